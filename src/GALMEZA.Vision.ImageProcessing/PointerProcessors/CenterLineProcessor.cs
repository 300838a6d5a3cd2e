using Emgu.CV;
using Emgu.CV.Structure;
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.Core.Utilities.ROI;
using GALMEZA.Vision.DB;
using GALMEZA.Vision.DB.Interfaces;
using GALMEZA.Vision.ImageProcessing.Helpers;
using GALMEZA.Vision.Managers;
using GALMEZA.Vision.Models;
using GALMEZA.Vision.Models.ProcessResults;
using System;
using System.Drawing;

namespace GALMEZA.Vision.ImageProcessing
{
    /// <summary>
    /// Defines a processor for center line result.
    /// </summary>
    /// <remarks>
    /// This step is intended to be used as a beginning of the visual process
    /// for the pointer angle misalignment, it includes:
    /// - Canny Algorithm
    /// - Hough Lines Algorithm
    /// It also converts the HoughLines resulting line information into a
    /// more usable result to be managed by VisionObject sets.
    ///
    /// Only one ROI is expected from this processor, using a valid <see cref="ShapeType"/>
    /// for the line.
    /// </remarks>
    [System.Runtime.Versioning.SupportedOSPlatform("Windows")]
    public class CenterLineProcessor :
        PointerProcessorBase<CenterLineParameters, Bgr, byte, Bgr, byte>
    {
        /// <summary>
        /// Pointer line identifier.
        /// </summary>
        public const string PointerLineName = "Center Line";

        /// <inheritdoc/>
        public override string LineName => PointerLineName;

        /// <inheritdoc/>
        public override bool IsObjectManagerRequired => false;

        /// <inheritdoc/>
        protected override IProcessResult GetProcessResult()
        {
            return GetCenterLine(ProcessModel, Parameters);
        }

        /// <inheritdoc/>
        protected override IProcessResult GetErrorProcessResult(Exception ex, Image<Bgr, byte> explicitImage = null, IEnumerable<VisionObject> explicitObjects = null)
        {
            // The error result carries only the exception message and the process source. The
            // explicit image and objects are not used.
            return ProcessLineResult.CreateInvalidLineResult(Source, ex.Message);
        }

        /// <summary>
        /// Only the first annulus ROI is used, and any other annulus ROIs are ignored. Without one,
        /// the step throws before any image work is done.
        /// </summary>
        private IProcessResult GetCenterLine(IProcessModel processModel, CenterLineParameters parameters)
        {
            IRoiDefinition pointerRoi = GetFirstOrDefaultRoiDefinition(ShapeType.Annulus);

            if (pointerRoi == null)
            {
                throw new InvalidOperationException("Could not find any annulus ROI for the process.");
            }

            // This processor runs Canny on the preprocessed ROI image before the Hough detection.
            // PointerAngleProcessor passes the preprocessed image to the detector without this
            // step.
            Image<Bgr, byte> pointerRoiImg = GetCannyImage(
                  GetRoiOffsetedPreprocessedImage<Bgr, byte>(processModel, pointerRoi, null),
                  parameters);

            // The returned line is read from the set's offset objects, while the resulting image
            // stays in ROI coordinates.
            Image<Bgr, byte> resultingImage = GetCenterLine(parameters, pointerRoi, pointerRoiImg, out LineSegment2D pointerLineFound,
                out VisionObjectSet visionObjectContainer);

            // The image and the object set are registered before the result is returned, so they
            // stay attached to this ROI for the rest of the step.
            ImageRoiModels.AddModel(pointerRoi, resultingImage);
            VisionObjectSets.Register(visionObjectContainer);

            return new ProcessLineResult(pointerLineFound, "Center Line found.");
        }
    }
}
