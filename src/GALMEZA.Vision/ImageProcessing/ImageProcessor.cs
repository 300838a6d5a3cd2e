using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Versioning;
using Emgu.CV;
using Emgu.CV.Structure;
using GALMEZA.Extensions;
using GALMEZA.Vision.Core;
using GALMEZA.Vision.Core.Helpers;
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.Core.ImageProcessing;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.Core.Utilities.ROI;
using GALMEZA.Vision.DB;
using GALMEZA.Vision.DB.Interfaces;
using GALMEZA.Vision.Managers;
using GALMEZA.Vision.Models;
using GALMEZA.Vision.Models.Interfaces;
using GALMEZA.Vision.Models.ProcessResults;
using GALMEZA.Vision.Utilities;

namespace GALMEZA.Vision.ImageProcessing
{
    /// <summary>
    /// Represents a generic image processor. To create a new image processor,
    /// create a new class and inherit this class. TProcessParameters must be a
    /// <see cref="IVisionProcessParameters"/> implementation.
    /// </summary>
    /// <typeparam name="TProcessParameters">A <see cref="IVisionProcessParameters"/>
    /// derived type that represents the process parameters for the processor
    /// </typeparam>
    /// <typeparam name="TColorIn">A <see cref="IColor"/>-implementing
    /// type for the <c>Image</c>'s color.</typeparam>
    /// <typeparam name="TDepthIn">A <c>struct</c> type for the
    /// <c>Image</c>'s depth.</typeparam>
    /// <typeparam name="TColorOut">A <see cref="IColor"/>-implementing
    /// type for the result image's color.</typeparam>
    /// <typeparam name="TDepthOut">A <c>struct</c> type for the
    /// result image's depth.</typeparam>
    [SupportedOSPlatform("Windows")]
    public abstract class ImageProcessor<
        TProcessParameters, TColorIn, TDepthIn, TColorOut, TDepthOut> : Interfaces.IImageProcessor
        where TProcessParameters : IVisionProcessParameters, new()
        where TColorIn : struct, IColor
        where TDepthIn : new()
        where TColorOut : struct, IColor
        where TDepthOut : new()
	{
        /// <summary>
        /// Gets the process model used this processor.
        /// </summary>
        public IProcessModel ProcessModel { get; }

        /// <summary>
        /// Gets the process result for this process.
        /// </summary>
        public IProcessResult ProcessResult { get; protected set; }

        /// <summary>
        /// Gets a valid list of <see cref="IRoiDefinition"/> instances.
        /// </summary>
        public IEnumerable<IRoiDefinition> RoiDefinitions => ProcessModel.Roi.Definitions;

        public TProcessParameters Parameters { get; }

        /// <summary>
        /// Gets the source <see cref="Image"/> for processing.
        /// </summary>
        public Image<TColorIn, TDepthIn> Source { get; }

        /// <summary>
        /// Gets the <see cref="VisionObjectManager"/> instance. This <em>can</em> be <c>null</c>.
        /// </summary>
        public VisionObjectManager VisionObjectManager { get; }

        public VisionObjectSets VisionObjectSets { get; }

        /// <summary>
        /// Gets the source image's size.
        /// </summary>
        public Size SourceSize => Source.Size;

        /// <summary>
        /// Override to return false to keep objects in the order the result or VisionObjectSets
        /// supplied them.
        /// </summary>
        public virtual bool OrderVisionObjects => true;
        /// <summary>
        /// Defaults to the mask application of the model's ROI.
        /// </summary>
        public virtual DataOutsideRoiCondition ProcessRoiCondition => ProcessModel.Roi.MaskApplication;

        /// <summary>
		/// Initializes a new <see cref="ImageProcessor"/> instance.
		/// </summary>
		/// <param name="processModel">The processing model which contains
		/// previously loaded data.</param>
        /// <param name="vObjectManager">The <see cref="VisionObjectManager"/>
        /// or its inheritor to be used when generating new process objects.</param>
        /// <seealso cref="VisionObjectManager" />
		public ImageProcessor(IProcessModel processModel, VisionObjectManager vObjectManager)
		{
			if (processModel == null) throw new ArgumentNullException(nameof(processModel));

            double ang = processModel.Roi.Rotation;
            ProcessModel = processModel;

            Source = processModel.Bitmap.ToImage<TColorIn, TDepthIn>();
            // The source is rotated only when the ROI angle reaches
            // RoiMaskUtilities.MinAllowedRotation in either direction. The unrotated image is
            // disposed when the using block ends, so Source must end up holding the image returned
            // by ImageRotation.
            if (Math.Abs(ang) >= RoiMaskUtilities.MinAllowedRotation)
                using (var unrotated = Source) Source = unrotated.ImageRotation(ang);

            // Requires the new() constraint. Parameters are filled from the same model the
            // processor was built with.
            Parameters = new TProcessParameters();
            Parameters.LoadFromModel(processModel);

            // Stored as given; this may be null.
            VisionObjectManager = vObjectManager;
            VisionObjectSets = new VisionObjectSets();
        }

        public void ProcessImage()
        {
            // Exceptions thrown by GetProcessResult do not escape here. They are turned into a
            // failing result.
            ProcessResult = GetProcessResultBase();
        }

        /// <summary>
        /// Implementations may leave Objects null. The base then fills it from VisionObjectSets.
        /// </summary>
        protected abstract IProcessResult GetProcessResult();
        protected virtual IProcessResult GetProcessResultBase()
        {
            IProcessResult result;
            try
            {
                result = GetProcessResult();
            }
            catch (Exception ex)
            {
                // Only the exception message is kept, as the Details of a failing result.
                result = GetErrorProcessResult(ex);
            }
            // This runs for error results too, so a failing result still carries the objects
            // collected before the exception.
            FillImageAndObjectsWhenNull(ref result);
            return result;
        }

        protected virtual void FillImageAndObjectsWhenNull<TProcessResult>(
            ref TProcessResult processResult) where TProcessResult : IProcessResult
        {
            // A non-null Objects list from the result is kept as given, even when empty. The
            // offset objects gathered in VisionObjectSets are used only when the result left it
            // null.
            IEnumerable<VisionObject> objects = processResult.Objects ?? VisionObjectSets.GetOffsetedVisionObjectList();

            if (OrderVisionObjects)
            {
                objects = OrderByIndexThenByName(objects);
            }
            // The ordering is materialized here, so later reads of Objects do not re-run the sort.
            processResult.Objects = objects.ToList();
        }

        private static IEnumerable<VisionObject> OrderByIndexThenByName(IEnumerable<VisionObject> objects)
        {
            // OrderBy is stable, so objects with equal Index and Name keep their input order.
            return objects
                .OrderBy(v => v.BlobInfo.Index)
                .ThenBy(v => v.Name);
        }

        protected virtual IProcessResult GetErrorProcessResult(Exception ex)
        {
            return GetDefaultProcessResult(false, ex.Message);
        }

        protected static PreprocessParamValue GetPreprocessParamValueObj(Preprocess preprocess,
            string paramName)
        {
            if (preprocess == null)
            {
                throw new ArgumentNullException(nameof(preprocess));
            }

            if (string.IsNullOrWhiteSpace(paramName))
            {
                throw new ArgumentException($"'{nameof(paramName)}' cannot be null or whitespace.",
                    nameof(paramName));
            }

            // The match is ordinal and case-sensitive. With duplicate names the first one wins,
            // and null is returned when none matches.
            return preprocess.PreprocessParamValues.FirstOrDefault(
                p => p.ParameterKey.Name.Equals(paramName, StringComparison.Ordinal));
        }

        /// <summary>
        /// Gets the value of a pre-processing parameter within a pre-processing.
        /// </summary>
        /// <typeparam name="TValue">The <see cref="Type"/> of the value of the
        /// pre-processing parameter.</typeparam>
        /// <param name="preprocess">The pre-processing of interest.</param>
        /// <param name="paramName">The name of the pre-processing parameter.</param>
        /// <returns>The parameter value with type <typeparamref name="TValue"/>.</returns>
        protected static TValue GetPreprocessParamValue<TValue>(Preprocess preprocess,
            string paramName)
        {
            if (preprocess == null)
            {
                throw new ArgumentNullException(nameof(preprocess));
            }

            var preprocessParameter = GetPreprocessParamValueObj(preprocess, paramName);
            if (preprocessParameter == null)
            {
                // A missing parameter is an error here, whereas GetPreprocessParamValueObj returns
                // null for it.
                throw new InvalidOperationException(
                    $"Could not find preprocess param value with name '{paramName}' for preprocess " +
                    $"of type {preprocess.PreprocessMethod?.Type}.");
            }
            return preprocessParameter.Value.Parse<TValue>();
        }

        /// <summary>
        /// Gets all preprocesses of the specified <paramref name="preprocessType"/>.
        /// </summary>
        /// <param name="processModel">The <see cref="IProcessModel"/> containing
        /// the preprocess list of interest.</param>
        /// <param name="preprocessType">The preprocess type of interest.</param>
        /// <returns>The preprocesses of the <paramref name="preprocessType"/> (empty when none
        /// match), or <c>null</c> if <paramref name="processModel"/> had an empty list of
        /// preprocesses.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="processModel"/> isNull.</exception>
        /// <exception cref="InvalidOperationException">At least one preprocess is missing its
        /// <see cref="PreprocessMethod"/>, impossibilitating further process steps.</exception>
        protected static IEnumerable<Preprocess> GetAllPreprocessOfType(
            IProcessModel processModel, PreprocessType preprocessType)
        {
            if (processModel == null)
            {
                throw new ArgumentNullException(nameof(processModel));
            }

            var preprocesses = processModel.Preprocesses;
            // An empty list gives null rather than an empty sequence. Callers must handle null, as
            // HasMorphologicalPreprocess does with ?. and == true.
            if (!preprocesses.Any())
            {
                return null;
            }

            // Every preprocess is checked, not only those of the requested type, because the
            // filter below dereferences PreprocessMethod on each item.
            if (preprocesses.Any(p => p.PreprocessMethod == null))
            {
                throw new InvalidOperationException("At least on preprocess is missing its preprocess method.");
            }

            // Where is deferred: Preprocesses is read again and filtered only when the caller
            // enumerates the result.
            return processModel.Preprocesses.Where(p => p.PreprocessMethod.Type.Equals(preprocessType));
        }

        protected IRoiDefinition GetFirstOrDefaultRoiDefinition(ShapeType shapeType)
        {
            // Returns the first ROI of the given shape type, or null when there is none.
            return RoiDefinitions.FirstOrDefault(r => r.RoiType.Equals(shapeType));
        }

        /// <summary>
        /// Increases the source's size and adds a black background.
        /// </summary>
        /// <typeparam name="TColor">Image's color type.</typeparam>
        /// <typeparam name="TDepth">Image's depth type.</typeparam>
        /// <param name="image">Source image to manipulate.</param>
        /// <param name="roi">ROI where the source will be pasted into.</param>
        /// <param name="biggerSize">The new size of the image after manipulation.</param>
        /// <param name="offset">The offset to be added to the original <see cref="Point.Empty"/>
        /// of black-background image.</param>
        /// <returns>The newly-created image from the <paramref name="image"/>.</returns>
        protected static Image<TColor, TDepth> IncreaseImageSizeWBlackBackground<TColor, TDepth>(
            Image<TColor, TDepth> image, IRoiDefinition roi, Size biggerSize,
            Point? offset = null)
            where TColor : struct, IColor
            where TDepth : new()
        {
            var background = new Image<TColor, TDepth>(biggerSize);
            // The paste uses default(DataOutsideRoiCondition) as its condition. With no offset
            // given, the image is pasted relative to (0,0) of the new background.
            return PasteImageResult(background, roi, image, default(DataOutsideRoiCondition), offset ?? Point.Empty);
        }

        /// <summary>
        /// Checks if the <paramref name="processModel"/> has any preprocesses
        /// to be applied and, if so, apply the pre-processing.
        /// </summary>
        /// <returns>The <paramref name="source"/> image with the pre-processing methods
        /// applied in case the process contains any pre-processed; the
        /// <paramref name="source"/> itself otherwise.
        /// </returns>
        protected static Image<TColorIn, TDepthIn> PreprocessImageWhenAllowed(
            IProcessModel processModel, Image<TColorIn, TDepthIn> source)
        {
            if (processModel.ApplyPreprocessing)
            {
                // The preprocessed image comes from PreProcessChunk, so callers should not assume
                // it is the same instance as source.
                return ImagePreProcessing.PreProcessChunk(source, processModel.Preprocesses);
            }

            return source;
        }

        /// <summary>
        /// Gets the pre-processed image within a region of interest (ROI) definition get offset from the original image.
        /// If this process is a standard one (not a tool), use the correct gets ROI definitions method instead.
        /// </summary>
        /// <typeparam name="TColor">The image's color type.</typeparam>
        /// <typeparam name="TDepth">The image's color depth type.</typeparam>
        /// <param name="processModel">The pre-processing data and information.</param>
        /// <param name="roi">The ROI where the masking operations will occur.</param>
        /// <param name="roiCondition">The condition to be applied when there's
        /// no match in the mapping between the <paramref name="roi"/> mask and
        /// the original image. Defaults to <see cref="DataOutsideRoiCondition.MaskROI" />,
        /// since this represents an exception in a tool processing.
        /// </param>
        /// <param name="extraPreprocesses">A list of pre-processes to be
        /// executed in beforehand the ROI masking. These are NOT added to
        /// the <paramref name="processModel"/> objects.</param>
        /// <returns>The pre-processed images.</returns>
        protected static Image<TColor, TDepth> GetRoiOffsetedPreprocessedImage<TColor, TDepth>(IProcessModel processModel, IRoiDefinition roi, 
            List<Preprocess> extraPreprocesses = null, DataOutsideRoiCondition roiCondition = DataOutsideRoiCondition.MaskROI, 
            Image<TColor, TDepth> explicitImage = null, Point? offset = null)
            where TColor : struct, IColor
            where TDepth : new()
        {
            if (processModel == null)
                throw new ArgumentNullException(nameof(processModel));

            if (roi == null)
                throw new ArgumentNullException(nameof(roi));

            if (explicitImage != null)
            {
                // The explicit image is set on a shallow copy, so the bitmap of the caller's model
                // is not replaced. Other members are still shared with the original.
                processModel = processModel.GetShallowCopy() as IProcessModel;

                processModel.SetCurrentBitmap(explicitImage.ToBitmap());
            }

            return ProcessRoiUtilities.GetPreprocessedImage<TColor, TDepth>(processModel, roi,
                roiCondition, extraPreprocesses, offset);
        }

        protected static Image<TColor, TDepth> PasteImageResult<TColor, TDepth>(Image<TColor, TDepth> source,
            IRoiDefinition roi, Image<TColor, TDepth> roiImg, DataOutsideRoiCondition condition, Point offset)
            where TColor : struct, IColor
            where TDepth : new()
        {
            // Wraps a single ROI image so the one-image paste shares the collection path.
            var pasteableModels = new ImageRoiModelCollection<TColor, TDepth>()
            {
                new ImageRoiModel<TColor, TDepth>(roi, roiImg)
            };

            return PasteImageResults(source, pasteableModels, condition, offset);
        }
        protected static Image<TColor, TDepth> PasteImageResults<TColor, TDepth>(Image<TColor, TDepth> source, 
            ImageRoiModelCollection<TColor, TDepth> pasteableModels, DataOutsideRoiCondition condition, Point offset)
            where TColor : struct, IColor
            where TDepth : new()
        {
            return BitmapMergeUtilities.GetResultingImage(source, pasteableModels, condition, offset);
        }

        protected IProcessResult GetDefaultProcessResult(bool result, string details = default)
        {
            // A missing details string becomes empty, so Details is never null here.
            if (details == null)
            {
                details = string.Empty;
            }

            IProcessResult ret;
            if (result)
            {
                ret = new PassProcessResult()
                {
                    Details = details
                };
            }
            else
            {
                ret = new FailProcessResult()
                {
                    Details = details
                };
            }

            return ret;
        }

        protected static bool HasMorphologicalPreprocess(IProcessModel processModel, MorphologicalOperations operation)
        {
            // A null result (no preprocesses) compares unequal to true, giving false. Each
            // morphological preprocess must have an "operation" parameter, or
            // GetPreprocessParamValue throws.
            return GetAllPreprocessOfType(processModel, PreprocessType.MorphologicalOperation)?.Any(
                preprocess =>
                    GetPreprocessParamValue<MorphologicalOperations>(preprocess, "operation").Equals(operation)) == true;
        }

        protected static Preprocess GenerateMorphologicalPreprocess(MorphologicalOperations operation, int kernelSize)
        {
            // These keys must match the names read back elsewhere, such as "operation" in
            // HasMorphologicalPreprocess.
            return PreprocessVisionDbCatalog.GeneratePreprocess(PreprocessType.MorphologicalOperation, false,
                new Dictionary<string, object>
                {
                    ["operation"] = operation,
                    ["kernelSize"] = kernelSize
                });
        }

        /// <summary>
        /// Returns the Canny result image for a given source image and Canny parameters.
        /// </summary>
        /// <typeparam name="TColor">The image's color type.</typeparam>
        /// <typeparam name="TDepth">The image's depth type.</typeparam>
        /// <param name="source">The image to be processed.</param>
        /// <param name="edgeDetectionParams">The Canny configuration parameters.</param>
        /// <returns>The Canny image result.</returns>
        protected static Image<TColor, TDepth> GetCannyImage<TColor, TDepth>(Image<TColor, TDepth> source,
            IEdgeDetectionParameters edgeDetectionParams)
            where TColor : struct, IColor
            where TDepth : new()
        {
            return source.DetectEdgesCanny(edgeDetectionParams.KernelSize, edgeDetectionParams.CannyLowerThreshold,
                edgeDetectionParams.CannyUpperThreshold);
        }

        /// <summary>
        /// Gets the first shape info available in the <paramref name="visionObjectSet"/>.
        /// </summary>
        /// <typeparam name="TShapeInfo">The type to cast the current's set first information.</typeparam>
        /// <param name="visionObjectSet">The <see cref="VisionObjectSet"/> which will be looked into.</param>
        /// <param name="offseted">Indicates whether to look to the <paramref name="visionObjectSet"/>'s
        /// offseted objects or to its local ones.</param>
        /// <returns>The first shape information found in a <see cref="VisionObject"/>
        /// within the <paramref name="visionObjectSet"/>.
        /// </returns>
        /// <exception cref="InvalidOperationException">No valid shape info available.</exception>
        protected static TShapeInfo GetFirstValidShapeInfo<TShapeInfo>(VisionObjectSet visionObjectSet, bool offseted)
            where TShapeInfo : class, IShapeInfo
        {
            // Objects whose BlobInfo is null or of another type are skipped. An empty set falls
            // through to the exception.
            foreach (var candidate in offseted ? visionObjectSet.OffsetedObjects : visionObjectSet.LocalObjects)
            {
                var candidateInfo = candidate.BlobInfo as TShapeInfo;

                if (candidateInfo != null)
                {
                    return candidateInfo;
                }
            }

            throw new InvalidOperationException("Matching result data does not contain a valid shape info" +
                $" of type {typeof(TShapeInfo).Name}.");
        }
    }
}
