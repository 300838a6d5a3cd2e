/*
 * Base for the pointer processors, limiting the ROI-unseparable processor to Hough-line parameters
 * and supplying one detection routine. GetCenterLine runs HoughCenterLineDetector on an ROI image
 * and wraps the line in a VisionObject named by the subclass's LineName. It puts that object in a
 * VisionObjectSet tied to the ROI and reads the offsetted line back. Callers register the returned
 * set and image themselves.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.Core.Utilities.ROI;
using GALMEZA.Vision.DB;
using GALMEZA.Vision.DB.Interfaces;
using GALMEZA.Vision.ImageProcessing.Helpers;
using GALMEZA.Vision.Managers;
using GALMEZA.Vision.Models;
using System.Collections.Generic;
using System.Linq;

namespace GALMEZA.Vision.ImageProcessing
{
    [System.Runtime.Versioning.SupportedOSPlatform("Windows")]
    public abstract class PointerProcessorBase<THoughLinesParameters, TColorIn, TDepthIn, TColorOut, TDepthOut>
        : RoiUnseparableImageProcessor<THoughLinesParameters, TColorIn, TDepthIn, TColorOut, TDepthOut>
        where THoughLinesParameters : IHoughLinesParameters, IVisionProcessParameters, new()
        where TColorIn : struct, IColor
        where TDepthIn : new()
        where TColorOut : struct, IColor
        where TDepthOut : new()
    {
        /// <summary>
        /// Used as the Name of the detected line's VisionObject; CenterLineProcessor and
        /// PointerAngleProcessor each return their own constant.
        /// </summary>
        public abstract string LineName { get; }

        protected Image<Bgr, byte> GetCenterLine(IHoughLinesParameters parameters, IRoiDefinition pointerRoi, Image<Bgr, byte> pointerRoiImg,
            out LineSegment2D pointerLine, out VisionObjectSet visionObjectContainer)
        {
            HoughCenterLineDetector<Bgr, byte> centerLineDetector = new(pointerRoiImg, parameters);
            // ComputeCenterLine has to run before ResultLine and ResultImage are read.
            centerLineDetector.ComputeCenterLine();
            LineSegment2D centerLineFound = centerLineDetector.ResultLine;

            VisionObject centerLine = new()
            {
                Name = LineName,
                BlobInfo = new Core.Models.LineInfo(centerLineFound)
            };

            visionObjectContainer = new VisionObjectSet(new List<VisionObject>() { centerLine }, pointerRoi);
            // The out line is taken from the set's offsetted copy instead of centerLineFound, so
            // it reflects the ROI the set was built with.
            Core.Models.LineInfo resultingLine = visionObjectContainer.OffsetedObjects.FirstOrDefault()?.BlobInfo as Core.Models.LineInfo;
            pointerLine = resultingLine.ToLineSegment2D();

            return centerLineDetector.ResultImage;
        }
    }
}
