using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using GALMEZA.Mathematics;
using GALMEZA.Vision.Core;
using GALMEZA.Vision.Core.Extensions;
using GALMEZA.Vision.Core.Helpers;
using GALMEZA.Vision.Core.ImageProcessing;
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.Core.Managers;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.DB;
using GALMEZA.Vision.DB.Interfaces;
using GALMEZA.Vision.Managers;
using GALMEZA.Vision.Models;
using GALMEZA.Vision.Models.ProcessResults;
using GALMEZA.Vision.Utilities;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace GALMEZA.Vision.ImageProcessing
{
    /// <summary>
    /// Base class for those processes that do not need the separation of ROIs. The method <see cref="GetCurrentImageResult"/> 
    /// pastes the processed ROI images into the source image.
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public abstract class RoiUnseparableImageProcessor<TProcessParameters, TColorIn, TDepthIn, TColorOut, TDepthOut>
        : ImageProcessorBase<TProcessParameters, TColorIn, TDepthIn, TColorOut, TDepthOut>
        where TProcessParameters : IVisionProcessParameters, new()
        where TColorIn : struct, IColor
        where TDepthIn : new()
        where TColorOut : struct, IColor
        where TDepthOut : new()
    {
        /// <inheritdoc/>
        public RoiUnseparableImageProcessor()
        {
            // Created once and never replaced, so derived processes fill this same collection for
            // the life of the processor.
            ImageRoiModels = new ImageRoiModelCollection<TColorOut, TDepthOut>();
        }

        /// <summary>
        /// Gets the collection of predominant images after executing the process.
        /// </summary>
        protected ImageRoiModelCollection<TColorOut, TDepthOut> ImageRoiModels { get; }

        /// <summary>
        /// Converts the original source image to the return image defined by this process, exchanging the pixels on all <see cref="IRoiDefinition"/>s
        /// <see cref="ImageRoiModels"/> processed images.
        /// </summary>
        protected Image<TColorOut, TDepthOut> GetCurrentImageResult()
        {
            // Source is first converted to the output color and depth so the processed ROI images
            // can be pasted into an image of their own type.
            return PasteImageResults(Source.Convert<TColorOut, TDepthOut>(), ImageRoiModels, ProcessRoiCondition, ProcessModel.Roi.Offset);
        }

        /// <inheritdoc/>
        protected override IProcessResult GetProcessResultBase()
        {
            var procResult = base.GetProcessResultBase();
            // A result image already set by the base is kept; the pasted image is built only when
            // none exists.
            if (procResult.Image == null)
            {
                // The result image is held as Bgr bytes, whatever TColorOut and TDepthOut are.
                procResult.Image = GetCurrentImageResult().Convert<Bgr, byte>();
            }

            return procResult;
        }
    }

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public partial class BlobColorProcessor : RoiSeparableImageProcessorBase<BlobColorParameters, ProcessColorResult, Bgr, byte, Bgr, byte>
    {
        public override bool IsSingleRoiProcess => true;
    }

    /// <summary>
    /// The base image processor for processes handling detection and counting of BLOBs.
    /// </summary>
    /// <typeparam name="TBlobCountParameters">The <see cref="IBlobDetectionParameters"/> type of the BLOB detector.</typeparam>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public abstract class BlobCountProcessorBase<TBlobCountParameters>
        : RoiSeparableImageProcessorBase<TBlobCountParameters, ProcessRangeResult<uint>, Bgr, byte, Bgr, byte>
        where TBlobCountParameters : IBlobDetectionParameters, new()
    {
        protected abstract Image<Bgr, byte> LocateBlobs(Image<Bgr, byte> source, TBlobCountParameters parameters, out List<VisionObject> detectedBlobs);

        /// <summary>
        /// Gets the point representing the start of the grid.
        /// </summary>
        protected Point? ReferencePoint { get; private set; }

        public override bool IsSingleRoiProcess => false;

        /// <inheritdoc/>
        public override void Initialize(IProcessModel processModel, IVisionObjectManager vObjectManager)
        {
            base.Initialize(processModel, vObjectManager);
            // Read again on every initialization so it follows the current model; null when the
            // model has no point reference ROI.
            ReferencePoint = GetReferencePointIfAny(processModel);
        }

        protected override ProcessRangeResult<uint> MergeRoiSeparableResults(ICollection<ProcessRangeResult<uint>> procResults, IProcessModel processModel, TBlobCountParameters parameters, Image<Bgr, byte> resImage, List<VisionObject> visionObjects)
        {
            // The range of the merged result comes from the first result, so an empty set cannot
            // be merged.
            if (!procResults.Any())
            {
                throw new InvalidOperationException("No results found.");
            }

            // Every per-ROI result takes its range from the same parameters, so the first stands
            // for all. The value is the count of the merged objects, not a sum of per-ROI values.
            var first = procResults.First();
            return new ProcessRangeResult<uint>(first.Min, first.Max, (uint)visionObjects.Count)
            {
                Details = $"Object count: {visionObjects.Count}",
                Objects = visionObjects.ToList(),
                Image = resImage,
            };
        }

        protected override void AfterRoiProcessMethod(ref IProcessResult procResult, IProcessModel processModel, TBlobCountParameters parameters)
        {
            var showIndices = parameters.ShowIndices;
            var sweepDirection = parameters.SweepDirection;
            var gridColor = Color.FromArgb(0, 128, 0); //green
            var indicesColor = Color.FromArgb(0, 125, 255); //blue

            // Runs even when indices are hidden, so the stored object order does not depend on
            // ShowIndices. ReferencePoint may be null here.
            var rearrangedObjs = VisionObjectUtilities.RearrangeVisionObjs(procResult.Objects, sweepDirection, ReferencePoint);
            procResult.Objects = rearrangedObjs.OrderBy(s => s.BlobInfo.Index).ToList();

            if (!showIndices) { return; }

            // Drawing on a clone leaves the image instance of the incoming result unchanged.
            var drawnImage = procResult.Image.Clone();

            GALMEZAImaging.DrawIndexes(ref drawnImage, rearrangedObjs, FontFace.HersheySimplex, 0.6, gridColor, indicesColor, 2);

            procResult.Image = drawnImage;
        }

        /// <inheritdoc/>
        protected override ProcessRangeResult<uint> RoiSeparableMethodProcess(IProcessModel processModel, ImageRoiModel<Bgr, byte> sourceModel, TBlobCountParameters parameters, ImageRoiModel<Bgr, byte> templateModel, out VisionObjectSets visionObjectSets)
        {
            visionObjectSets = new VisionObjectSets();

            // The expected range comes from the parameters; the value starts at zero.
            var result = new ProcessRangeResult<uint>(parameters.ExpectedMin, parameters.ExpectedMax, 0);

            var blobImage = LocateBlobs(sourceModel.Image, parameters, out var visionObjects);

            result.Image = blobImage.ToBgrImage();

            // The detected blobs leave this method through visionObjectSets, tied to the ROI of
            // this source.
            visionObjectSets.RegisterRange(visionObjects, sourceModel.Roi);

            result.Value = (uint)result.Objects.Count;
            result.Details = $"Object count: {result.Objects.Count}";

            return result;
        }

        /// <summary>
        /// Retrieves the <see cref="IRoiDefinition.RoiType"/> <see cref="ShapeType.Point"/> found in the reference rois of the given <paramref name="processModel"/>.
        /// If not found returns <c>null</c>.
        /// </summary>
        protected static Point? GetReferencePointIfAny(IProcessModel processModel)
        {
            // Only the first point-type reference ROI counts; if its definition is not a
            // PointRoiDefinition the result is also null.
            var referencePointRoiDef = processModel.Roi.ReferenceRois.FirstOrDefault(roi => roi.RoiType.Equals(ShapeType.Point));
            if (referencePointRoiDef == null || !(referencePointRoiDef is PointRoiDefinition ptDef)) { return null; /* no point with reference */ }

            return ptDef.GetPoint().ToIntegerPoint();
        }
    }
}
