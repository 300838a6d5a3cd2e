using Emgu.CV;
using Emgu.CV.Structure;
using GALMEZA.Vision.Core.Helpers;
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.Core.Managers;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.DB.Interfaces;
using GALMEZA.Vision.Managers;
using GALMEZA.Vision.Models;
using GALMEZA.Vision.Models.ProcessResults;
using GALMEZA.Vision.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace GALMEZA.Vision.ImageProcessing
{
    /// <summary>
    /// Base class for those processes that need the separation of ROIs.
    /// </summary>
    /// <typeparam name="TProcessResultRoi">The type of the <see cref="IProcessResult"/> result for each ROI.</typeparam>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public abstract class RoiSeparableImageProcessorBase<TProcessParameters, TProcessResultRoi, TColorIn, TDepthIn, TColorOut, TDepthOut>
        : ImageProcessorBase<TProcessParameters, TColorIn, TDepthIn, TColorOut, TDepthOut>
        where TProcessParameters : IVisionProcessParameters, new()
        where TProcessResultRoi : IProcessResult
        where TColorIn : struct, IColor
        where TDepthIn : new()
        where TColorOut : struct, IColor
        where TDepthOut : new()
    {
        /// <summary>
        /// If <c>true</c>, the process only allows a single process result.
        /// </summary>
        public abstract bool IsSingleRoiProcess { get; }

        /// <summary>
        /// This method executes the process algorithm in a model per ROI approach, allowing certain processes to be run individually for each roi.
        /// </summary>
        /// <param name="processModel">The process model to use for the method.</param>
        /// <param name="inputModel">The ROI model being processed.</param>
        /// <param name="templateModel">The model for the template ROI.</param>
        /// <returns>A <see cref="IProcessResult"/> object representing the output of the execution.</returns>
        protected abstract TProcessResultRoi RoiSeparableMethodProcess(IProcessModel processModel, ImageRoiModel<TColorIn, TDepthIn> inputModel, TProcessParameters parameters, ImageRoiModel<TColorIn, TDepthIn> templateModel, out VisionObjectSets visionObjects);

        /// <summary>
        /// Set in Initialize from the process type. It drives UsesTemplate unless a subclass
        /// overrides that.
        /// </summary>
        public bool IsDualSearchZoneProcess { get; private set; }

        /// <summary>If <c>true</c>, each search zone is given its template (the template zone of the reference).</summary>
        protected virtual bool UsesTemplate => IsDualSearchZoneProcess;

        /// <inheritdoc/>
        public override void Initialize(IProcessModel processModel, IVisionObjectManager vObjectManager)
        {
            // The base call runs first, so processModel has been checked for null before
            // ProcessType is read.
            base.Initialize(processModel, vObjectManager);
            IsDualSearchZoneProcess = processModel.ProcessType.IsDualSearchZoneProcess();
        }

        /// <summary>
        /// Returns a <see cref="IProcessResult"/> object representing the <see cref="IProcessResult"/> results of the image process for each extracted roi.
        /// </summary>
        /// <param name="procResults">The results of the <see cref="RoiSeparableMethodProcess"/>, one for each roi.</param>
        /// <returns>A single <see cref="IProcessResult"/> object containing results of all roi executions.</returns>
        protected virtual IProcessResult MergeRoiSeparableResults(ICollection<TProcessResultRoi> procResults, IProcessModel processModel, TProcessParameters parameters, Image<TColorOut, TDepthOut> resImage, List<VisionObject> visionObjects)
        {
            // An empty collection always throws. With one result, that result is returned with its
            // objects and image replaced. With more, all are wrapped in a MultipleProcessResult.
            if (procResults.Count == 0)
            {
                throw new InvalidOperationException("No results available.");
            }

            if (IsSingleRoiProcess && procResults.Count > 1)
            {
                throw new InvalidOperationException("Text process only allows one process result.");
            }

            // The merged output is always stored as an 8-bit BGR image, whatever TColorOut is.
            var bgrImage = resImage.Convert<Bgr, Byte>();
            if (procResults.Count == 1)
            {
                var procResult = procResults.FirstOrDefault();
                procResult.Objects = visionObjects.ToList();
                procResult.Image = bgrImage;
                return procResult;
            }
            else
            {
                return new MultipleProcessResult(procResults.Cast<IProcessResult>()) { Objects = visionObjects.ToList(), Image = bgrImage };
            }
        }

        /// <summary>
        /// Hook that may replace the merged result through the ref argument.
        /// </summary>
        protected virtual void AfterRoiProcessMethod(ref IProcessResult procResult, IProcessModel processModel, TProcessParameters parameters) { }

        /// <inheritdoc/>
        protected override IProcessResult GetProcessResult()
        {
            var procResult = ProcessAndGetSeparableResults(ProcessModel, Source, Parameters);
            AfterRoiProcessMethod(ref procResult, ProcessModel, Parameters);
            return procResult;
        }

        /// <summary>
        /// Gets the process result from applying the <see cref="GetSeparableResults(IProcessModel, Image{TColorIn, TDepthIn}, TProcessParameters, out List{TProcessResultRoi}, out Image{TColorOut, TDepthOut}, out VisionObjectSets)"/> method and merging the results.
        /// </summary>
        private IProcessResult ProcessAndGetSeparableResults(IProcessModel processModel, Image<TColorIn, TDepthIn> source, TProcessParameters parameters)
        {
            List<TProcessResultRoi> roiResults;
            Image<TColorOut, TDepthOut> resImage;
            VisionObjectSets visionObjects;
            GetSeparableResults(processModel, source, parameters, out roiResults, out resImage, out visionObjects);

            if (resImage is null)
            {
                throw new InvalidOperationException("Image result for ROI processing cannot be null.");
            }

            // Objects with the ROI offsets applied, in the coordinates of the full image.
            List<VisionObject> offsetedResults = visionObjects.GetOffsetedVisionObjectList();

            var procResult = MergeRoiSeparableResults(roiResults, processModel, parameters, resImage, offsetedResults);
            // Registered only after a successful merge. The base class merges this set into the
            // final result in FillImageAndObjectsWhenMissing.
            VisionObjectSets.RegisterRange(visionObjects);
            return procResult;
        }

        /// <summary>
        /// Executes all separable roi methods and return the results found.
        /// </summary>
        private void GetSeparableResults(IProcessModel processModel, Image<TColorIn, TDepthIn> source, TProcessParameters parameters,
            out List<TProcessResultRoi> roiResults, out Image<TColorOut, TDepthOut> resImage, out VisionObjectSets visionObjects)
        {
            // A model without ROI definitions is processed as a single whole-image ROI.
            if (!processModel.Roi.Definitions.Any())
            {
                var wholeImageRes = RunProcessOnWholeImage(processModel, source, parameters, out visionObjects);
                resImage = wholeImageRes.Image.Convert<TColorOut, TDepthOut>();
                roiResults = new List<TProcessResultRoi>() { wholeImageRes };
            }
            else
            {
                roiResults = new List<TProcessResultRoi>(RunProcessOnRois(processModel, source, parameters, out resImage, out visionObjects));
            }
        }

        /// <summary>
        /// Executes the process on the whole <paramref name="sourceImg"/>.
        /// </summary>
        /// <returns>The <typeparamref name="TProcessResultRoi"/> process result over the whole image.</returns>
        private TProcessResultRoi RunProcessOnWholeImage(IProcessModel processModel, Image<TColorIn, TDepthIn> sourceImg, TProcessParameters parameters, out VisionObjectSets visionObjects)
        {
            sourceImg = PreprocessImageWhenAllowed(processModel, sourceImg);

            // The template is read without a search zone, so it is the whole preprocessed model
            // bitmap. It is read even when UsesTemplate is false.
            var templateRoi = GetTemplateRoiOffsetedPreprocessedImage(processModel, out var _);

            // A null ROI marks the model as covering the whole image.
            var wholeImageRoi = new ImageRoiModel<TColorIn, TDepthIn>(null, sourceImg);
            var wholeTemplateRoi = new ImageRoiModel<TColorIn, TDepthIn>(null, templateRoi);
            return RoiSeparableMethodProcess(processModel, wholeImageRoi, parameters, wholeTemplateRoi, out visionObjects);
        }

        /// <summary>
        /// Executes the process on all rois within the <paramref name="source"/>.
        /// </summary>
        /// <returns>An array of <typeparamref name="TProcessResultRoi"/> an array of the process results over each roi.</returns>
        private IEnumerable<TProcessResultRoi> RunProcessOnRois(IProcessModel processModel, Image<TColorIn, TDepthIn> source, TProcessParameters parameters, out Image<TColorOut, TDepthOut> resImage, out VisionObjectSets visionObjContainers)
        {
            visionObjContainers = new VisionObjectSets();
            Size originalImageSize = processModel.Bitmap.Size;
            // A single offset for all ROIs, used both to crop and to place each result back.
            Point offset = processModel.Roi.Offset;
            List<ICroppedRoiModel<TColorIn, TDepthIn>> roiImageModels = new List<ICroppedRoiModel<TColorIn, TDepthIn>>();

            List<TProcessResultRoi> roiResults = new List<TProcessResultRoi>();

            ImageRoiManager<TColorIn, TDepthIn> roiManager = new ImageRoiManager<TColorIn, TDepthIn>(source, true);
            // All ROIs are checked before any is processed, so a null entry throws before any work
            // is done.
            if (processModel.Roi.Definitions.Any(s => s == null))
            {
                throw new InvalidOperationException("At least one roi is null.");
            }

            foreach (var roi in processModel.Roi.Definitions)
            {
                IRoiDefinition defForTemplate = null;
                // Each search zone looks up its own template zone. Without UsesTemplate, the
                // template model passed on is null.
                var preprocessedTemplate = UsesTemplate ? GetTemplateRoiOffsetedPreprocessedImage(processModel, out defForTemplate, roi) : null;
                var imageModelTemplate = UsesTemplate ? new ImageRoiModel<TColorIn, TDepthIn>(defForTemplate, preprocessedTemplate) : null;

                roiManager.SetNewRoi(roi, offset);
                Image<TColorIn, TDepthIn> preparedImage = roiManager.GetRoiOnlyCopy();

                var preprocessedImage = PreprocessImageWhenAllowed(processModel, preparedImage);

                var imageModel = new ImageRoiModel<TColorIn, TDepthIn>(roi, preprocessedImage);

                var roiResult = RoiSeparableMethodProcess(processModel, imageModel, parameters, imageModelTemplate, out var visionObjs);

                // Every ROI result needs an image, because the merge below pastes it. The message
                // gives the top-left of the ROI's bounding rectangle.
                if (roiResult.Image == null)
                {
                    var p = roi.ToIntegerEnclosingRectangle();
                    throw new InvalidOperationException($"Image is missing in single roi result with point (X = {p.Left}, Y = {p.Top}).");
                }
                if (visionObjs != null && visionObjs.Any()) { visionObjContainers.RegisterRange(visionObjs); }

                roiResults.Add(roiResult);

                // Converted back to the input type so that all pieces and the source share one
                // type for the merge.
                roiImageModels.Add(new CroppedRoiModel<TColorIn, TDepthIn>(roiResult.Image.Convert<TColorIn, TDepthIn>(), roi, originalImageSize, offset));
            }

            // The merged image is disposed once it has been converted to the output type.
            using (var merged = BitmapMergeUtilities.MergeProcessedRoiResultsImage(roiImageModels, processModel.Roi.MaskApplication, source))
                resImage = merged.Convert<TColorOut, TDepthOut>();

            return roiResults;
        }

        /// <summary>
        /// Gets the source of type <typeparamref name="TColorIn"/> from the template ROI and preprocesses it.
        /// </summary>
        /// <param name="templateRoi">Output. The found template ROI.</param>
        /// <param name="roi">Optional. The search zone for which to find a template. If <c>null</c>, the template ROI is taken from the model's Bitmap.</param>
        /// <exception cref="ArgumentNullException"></exception>
        private static Image<TColorIn, TDepthIn> GetTemplateRoiOffsetedPreprocessedImage(IProcessModel processModel, out IRoiDefinition templateRoi, IRoiDefinition roi = null)
        {
            if (processModel is null)
            {
                throw new ArgumentNullException(nameof(processModel));
            }

            // The model's bitmap type is changed temporarily. The finally block restores it even
            // when the lookup throws.
            var oldBitmapType = processModel.ProcessBitmapType;
            var processType = processModel.ProcessType;

            templateRoi = null;
            try
            {
                // Templates are always read from the color bitmap, whatever type the step
                // processes.
                processModel.SetBitmapType(ProcessImageType.ColorBitmap);

                if (roi == null)
                {
                    return PreprocessImageWhenAllowed(processModel, processModel.Bitmap.ToImage<TColorIn, TDepthIn>());
                }

                // Only rectangular template zones are accepted. Any other shape is treated as not
                // found and throws.
                var roiDef = ProcessRoiUtilities.GetTemplateRoiDefinition(roi, processType) as RectangularRoiDefinition;
                if (roiDef == null)
                {
                    throw new InvalidOperationException($"Template roi not found for process with type '{processType}'.");
                }

                templateRoi = roiDef;

                using ImageRoiManager<TColorIn, TDepthIn> roiManager = new ImageRoiManager<TColorIn, TDepthIn>(processModel.Bitmap, true);
                roiManager.SetNewRoi(templateRoi);

                return PreprocessImageWhenAllowed(processModel, roiManager.GetRoiOnlyCopy());
            }
            finally
            {
                processModel.SetBitmapType(oldBitmapType);
            }
        }
    }
}
