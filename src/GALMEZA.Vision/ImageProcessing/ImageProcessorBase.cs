/*
 * Runs one vision process over the image carried by a process model and post-processes whatever a
 * derived class produces. Initialize must come first: it converts the model's bitmap to the input
 * image type, rotates it when the ROI rotation is large enough, loads Parameters and resets
 * VisionObjectSets and ProcessResult. ProcessImage then runs GetProcessResultBase, which turns an
 * exception from GetProcessResult into a fail result, merges offset objects, rejects duplicate
 * names, orders and rounds the objects, and logs pass or fail. If a manager is present, it stores
 * the objects. The static helpers look up preprocess parameters, extract and paste ROI images and
 * run Canny edge detection.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using GALMEZA.Vision.Core;
using GALMEZA.Vision.Core.Extensions;
using GALMEZA.Vision.Core.Helpers;
using GALMEZA.Vision.Core.ImageProcessing;
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.Core.Utilities.ROI;
using GALMEZA.Vision.DB;
using GALMEZA.Vision.DB.Interfaces;
using GALMEZA.Vision.ImageProcessing.Interfaces;
using GALMEZA.Vision.Interfaces.Managers;
using GALMEZA.Vision.Models;
using GALMEZA.Vision.Models.Interfaces;
using GALMEZA.Vision.Models.ProcessResults;
using GALMEZA.Vision.Utilities;
using Serilog;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Versioning;
using static GALMEZA.Extensions.ParsingExtensions;
using static GALMEZA.Vision.Core.ImageProcessing.GALMEZAImaging;

namespace GALMEZA.Vision.ImageProcessing
{
    /// <summary>
    /// Platform analyzers treat this class as Windows-only, so calls from code that is not
    /// Windows-only are flagged.
    /// </summary>
    [SupportedOSPlatform("Windows")]
    public abstract class ImageProcessorBase<TProcessParameters, TColorIn, TDepthIn, TColorOut, TDepthOut>
        : IImageProcessor
        where TProcessParameters : IVisionProcessParameters, new()
        where TColorIn : struct, IColor
        where TDepthIn : new()
        where TColorOut : struct, IColor
        where TDepthOut : new()
    {
        #region Properties

        /// <summary>
        /// Null until Initialize runs, so SourceSize, RoiDefinitions and ProcessRoiCondition throw
        /// a NullReferenceException if read before Initialize.
        /// </summary>
        public IProcessModel ProcessModel { get; private set; }
        public TProcessParameters Parameters { get; private set; }
        public Image<TColorIn, TDepthIn> Source { get; private set; }
        public IVisionObjectManager VisionObjectManager { get; private set; }
        public IProcessResult ProcessResult { get; private set; }
        public VisionObjectSets VisionObjectSets { get; private set; }
        /// <summary>
        /// ProcessImage checks this flag, and no shown code resets it; calling Initialize again
        /// replaces the stored state and leaves the flag true.
        /// </summary>
        public bool Initialized { get; private set; } = false;
        public Size SourceSize => Source.Size;
        public IEnumerable<IRoiDefinition> RoiDefinitions => ProcessModel.Roi.Definitions;
        /// <summary>
        /// Number of decimals ApplyDecimalRoundingToObjects passes to each object's
        /// BlobInfo.ApplyRound; overriding it changes the precision of every result object.
        /// </summary>
        public virtual int DecimalsToRoundObjectData => 6;
        public virtual DataOutsideRoiCondition ProcessRoiCondition => ProcessModel.Roi.MaskApplication;
        #endregion

        #region Constructors
        public ImageProcessorBase() { }
        #endregion

        #region Abstract method(s)
        /// <summary>
        /// When true, Initialize rejects a null object manager; when false, a null manager is
        /// accepted and ProcessImage skips storing objects.
        /// </summary>
        public abstract bool IsObjectManagerRequired { get; }
        /// <summary>
        /// Exceptions thrown here do not escape; GetProcessResultBase catches them and builds a
        /// fail result instead.
        /// </summary>
        protected abstract IProcessResult GetProcessResult();
        #endregion

        #region Public method(s)

        /// <summary>
        /// Both argument checks run before any property is assigned, so a rejected call leaves the
        /// previous initialization untouched.
        /// </summary>
        public virtual void Initialize(IProcessModel processModel, IVisionObjectManager vObjectManager)
        {
            if (processModel == null) throw new ArgumentNullException(nameof(processModel));
            if (IsObjectManagerRequired && vObjectManager == null)
                throw new ArgumentNullException(nameof(vObjectManager));

            // Rotate Image
            var angle = processModel.Roi.Rotation;

            // Prepare the source image.
            Source = processModel.Bitmap.ToImage<TColorIn, TDepthIn>();
            // Rotation happens only when the absolute angle reaches MinAllowedRotation; the using
            // block keeps a reference to the unrotated image and disposes it after Source points
            // to the rotated copy.
            if (Math.Abs(angle) >= RoiMaskUtilities.MinAllowedRotation)
                using (var unrotated = Source) Source = GALMEZAImaging.ImageRotation(unrotated, angle);

            // Store prerequisites.
            ProcessModel = processModel;
            // The new() constraint allows a fresh parameter object for every Initialize call,
            // filled from the model, so values from an earlier model do not carry over.
            Parameters = new TProcessParameters();
            Parameters.LoadFromModel(processModel);
            VisionObjectManager = vObjectManager;

            // Ensure empty results.
            VisionObjectSets = new VisionObjectSets();
            // Cleared so a result from an earlier run is not visible before ProcessImage produces
            // a new one.
            ProcessResult = null;

            // Initialized.
            Initialized = true;
        }
        /// <summary>
        /// Objects go to the manager under the model's VstepReference id cast to uint, and only
        /// when a manager exists and the result has at least one object; an empty result leaves the
        /// manager's entries unchanged.
        /// </summary>
        public void ProcessImage()
        {
            // Check is initialized.
            if (!Initialized)
                throw new InvalidOperationException("Processor is not properly initialized.");

            // Process the image and store the result.
            ProcessResult = GetProcessResultBase();

            // Do we have a valid vObjectManager and do we have objects to insert?
            if (VisionObjectManager != null)
                if (ProcessResult?.Objects != null && ProcessResult.Objects.Any())
                    VisionObjectManager.AddOrReplace((uint)ProcessModel.VstepReference.Id, ProcessResult.Objects);
        }

        /// <summary>
        /// Fixed order: produce the result, merge and validate the objects, round them, then run
        /// the finish hook. Rounding and logging therefore see the merged, ordered object set.
        /// </summary>
        protected virtual IProcessResult GetProcessResultBase()
        {
            IProcessResult processResult;
            try
            {
                // Only this call is inside the try; a duplicate-name exception from the merge step
                // propagates out of ProcessImage, and ProcessResult keeps its previous value.
                processResult = GetProcessResult();
            }
            catch (Exception ex)
            {
                // The fail result carries Source converted to Bgr and only the exception message.
                processResult = GetErrorProcessResult(ex);
            }
            // Passed by ref so an override can swap in a different result instance that the
            // remaining steps then use.
            FillImageAndObjectsWhenMissing(ref processResult);
            ApplyDecimalRoundingToObjects(processResult);
            // Runs last, so overrides see the final rounded object set.
            OnFinishedResultProcessing(processResult);
            return processResult;
        }

        /// <summary>
        /// Judge() decides the logged Pass or Fail text.
        /// </summary>
        protected virtual void OnFinishedResultProcessing(IProcessResult processResult)
        {
            Log.Debug("Process of type '{ProcessType}' finished with result: {Result}",
                ProcessModel.ProcessType,
                processResult.Judge() ? "Pass" : "Fail");
        }

        private void ApplyDecimalRoundingToObjects(IProcessResult processResult)
        {
            // A null result, null Objects or an empty set is left as is.
            if (processResult?.Objects == null || !processResult.Objects.Any()) return;
            foreach (var visionObject in processResult.Objects)
                visionObject.BlobInfo.ApplyRound(DecimalsToRoundObjectData);
        }
        /// <summary>
        /// Validation runs after the merge, so a name shared between a derived-result object and an
        /// offset object is caught. The ordered list is materialized before SetNewObjectSet, so the
        /// new set does not depend on a lazy query over the collection it replaces.
        /// </summary>
        protected virtual void FillImageAndObjectsWhenMissing<TProcessResult>(ref TProcessResult processResult) where TProcessResult : IProcessResult
        {
            // Merge the offseted objects into the result.
            processResult.MergeWithObjectSet(VisionObjectSets.GetOffsetedVisionObjectList());

            // Validate for name duplication.
            ValidateNameDuplication(processResult);

            // Order objects by index, then by name.
            var orderedObjects = OrderByIndexThenByName(processResult.Objects).ToList();
            processResult.SetNewObjectSet(orderedObjects);
        }
        #endregion

        #region Private method(s)
        private static void ValidateNameDuplication<TProcessResult>(TProcessResult processResult)
            where TProcessResult : IProcessResult
        {
            // The query is lazy and is evaluated again by Any, First and Count. GroupBy keeps
            // first-appearance order: for names A, B, A, C, C the duplicates are A then C, so the
            // message names 'A' with a total of 2.
            var duplicatedNames = processResult.Objects.GroupBy(o => o.Name)
                                                    .Where(g => g.Count() > 1)
                                                    .Select(g => g.Key);
            if (duplicatedNames.Any())
                throw new InvalidOperationException($"Vision objects have duplicated names. " +
                                               $"More than one object has the name '{duplicatedNames.First()}'. " +
                                               $"Total duplicated names: {duplicatedNames.Count()}.");
        }

        /// <summary>
        /// Index decides first and Name breaks ties. For (2,"b"), (1,"z"), (1,"a") the order
        /// becomes (1,"a"), (1,"z"), (2,"b").
        /// </summary>
        private static IEnumerable<VisionObject> OrderByIndexThenByName(IEnumerable<VisionObject> objects)
        {
            return objects.OrderBy(v => v.BlobInfo.Index)
                            .ThenBy(v => v.Name);
        }
        /// <summary>
        /// Without an explicit image, the fail result shows Source converted to Bgr;
        /// explicitObjects may stay null.
        /// </summary>
        protected virtual IProcessResult GetErrorProcessResult(Exception ex,
                                                               Image<Bgr, byte> explicitImage = null,
                                                               IEnumerable<VisionObject> explicitObjects = null)
        {
            return new FailProcessResult(
                        image: explicitImage ?? Source.ToBgrImage(),
                        objects: explicitObjects,
                        failMessage: ex.Message);
        }
        #endregion

        #region Protected static method(s)

        /// <summary>
        /// Names match ordinally and case-sensitively; a missing name gives null rather than an
        /// exception.
        /// </summary>
        protected static PreprocessParamValue GetPreprocessParamValueObj(Preprocess preprocess, string paramName)
        {
            if (preprocess is null)
                throw new ArgumentNullException(nameof(preprocess));
            if (string.IsNullOrWhiteSpace(paramName))
                throw new ArgumentException($"'{nameof(paramName)}' cannot be null or whitespace.", nameof(paramName));

            return preprocess.PreprocessParamValues
                    .FirstOrDefault(p => p.ParameterKey.Name.Equals(paramName, StringComparison.Ordinal));
        }
        /// <summary>
        /// Unlike GetPreprocessParamValueObj, a missing parameter throws, with the preprocess
        /// method type in the message; the stored value is then converted with Parse&lt;TValue&gt;.
        /// </summary>
        protected static TValue GetPreprocessParamValue<TValue>(Preprocess preprocess, string paramName)
        {
            if (preprocess is null)
                throw new ArgumentNullException(nameof(preprocess));

            var paramValue = GetPreprocessParamValueObj(preprocess, paramName);

            if (paramValue is null)
                throw new InvalidOperationException($"Could not find preprocess param value with name " +
                                                                        $"'{paramName}' for preprocess of type " +
                                                                        $"{preprocess.PreprocessMethod?.Type}.");
            return paramValue.Value.Parse<TValue>();
        }
        /// <summary>
        /// Returns null, not an empty sequence, when the model has no preprocesses, so callers must
        /// guard with ?. as HasMorphologicalPreprocess does.
        /// </summary>
        protected static IEnumerable<Preprocess> GetAllPreprocessOfType(IProcessModel processModel, PreprocessType preprocessType)
        {
            if (processModel is null)
                throw new ArgumentNullException(nameof(processModel));

            var allPreprocess = processModel.Preprocesses;
            if (!allPreprocess.Any()) return null;

            // Checked before filtering so the Where predicate below never dereferences a null
            // PreprocessMethod.
            if (allPreprocess.Any(p => p.PreprocessMethod is null))
                throw new InvalidOperationException("At least on preprocess is missing its preprocess method.");

            // The Where is lazy; Preprocesses is enumerated again each time the caller iterates
            // the returned sequence.
            return processModel.Preprocesses.Where(p => p.PreprocessMethod.Type.Equals(preprocessType));
        }

        /// <summary>
        /// Returns null when no ROI has the requested shape type.
        /// </summary>
        protected IRoiDefinition GetFirstOrDefaultRoiDefinition(ShapeType shapeType)
        {
            return RoiDefinitions.FirstOrDefault(r => r.RoiType.Equals(shapeType));
        }

        // Draw an image in the center of the black Background.
        // This new image can then be modified, like rotated or scaled. By doing that, important pixels of the original images won't be lost.
        protected static Image<TColor, TDepth> IncreaseImageSizeWBlackBackground<TColor, TDepth>(
            Image<TColor, TDepth> image,
            IRoiDefinition roi,
            Size biggerSize,
            Point? offset = null
            )
            where TColor : struct, IColor
            where TDepth : new()
        {
            // Create new Image, called background with the received frame size.
            var background = new Image<TColor, TDepth>(biggerSize);
            // The pasted image is masked by the ROI, and the offset defaults to (0,0) when none is
            // given.
            return PasteImageResult(background, roi, image, DataOutsideRoiCondition.MaskByRoi, offset ?? Point.Empty);
        }
        protected static Image<TColorIn, TDepthIn> PreprocessImageWhenAllowed(
            IProcessModel processModel,
            Image<TColorIn, TDepthIn> source)
        {
            // When preprocessing is off, the same instance is returned rather than a copy, so
            // disposing the result also disposes the source.
            return processModel.ApplyPreprocessing ?
                        ImagePreProcessing.PreProcessChunk(source, processModel.Preprocesses) :
                        source;
        }
        /// <summary>
        /// Gets the preprocessed portion of an image focused on ROI owner. The offset param is used when a larger image is used.
        /// </summary>
        /// <param name="roiCondition">
        /// DataOutsideRoiCondition.DontMake <= This is a contrived scenario, it doesn't make any sense to ask for the ROI of an included ROI.
        /// DataOutsideRoiCondition.Default <= If no roi is present, it will use the chunk from the whole image.
        /// DataOutsideRoiCondition.MaskByRoi <= It will read the orientation value as well to use a mask accordingly.
        /// </param>
        /// <param name="offset">The offset param is used when a larger image is used.</param>
        protected static Image<TColor, TDepth> GetRoiOffsetedPreprocessedImage<TColor, TDepth>(
            IProcessModel processModel,
            IRoiDefinition roi,
            List<Preprocess> extraPreprocesses = null,
            DataOutsideRoiCondition roiCondition = DataOutsideRoiCondition.DontMake,
            Image<TColor, TDepth> explicitImage = null,
            Point? offset = null)
            where TColor : struct, IColor
            where TDepth : new()
        {
            // Both arguments are checked before the model is copied, so a failed call has no side
            // effects.
            if (processModel is null)
                throw new ArgumentNullException(nameof(processModel));
            if (roi is null)
                throw new ArgumentNullException(nameof(roi));

            // If explicit image is not null, create a copy of process model to avoid side effects.
            if (explicitImage is not null)
            {
                // The shallow copy receives the explicit image's bitmap, so the caller's model
                // keeps its own bitmap while the ROI extraction reads the explicit image.
                processModel = processModel.GetShallowCopy() as IProcessModel;
                processModel.SetCurrentBitmap(explicitImage.ToBitmap());
            }
            return ProcessRoiUtilities.GetPreprocessedImage<TColor, TDepth>(processModel, roi, roiCondition, extraPreprocesses, offset);
        }
        protected static Image<TColor, TDepth> PasteImageResult<TColor, TDepth>(Image<TColor, TDepth> source,
                                                                     IRoiDefinition roi,
                                                                     Image<TColor, TDepth> roiImg,
                                                                     DataOutsideRoiCondition condition,
                                                                     Point offset)
            where TColor : struct, IColor
            where TDepth : new()
        {
            // Create an image roi model collection and paste the image using offset.
            var imageInfoModels = new ImageRoiModelCollection<TColor, TDepth>
            {
                new ImageRoiModel<TColor, TDepth>(roi, roiImg)
            };

            // Wraps the single ROI image in a one-item collection so the single and multi-image
            // paste paths share one implementation.
            return PasteImageResults(source, imageInfoModels, condition, offset);
        }
        protected static Image<TColor, TDepth> PasteImageResults<TColor, TDepth>(Image<TColor, TDepth> source,
                                                                     ImageRoiModelCollection<TColor, TDepth> pasteableModels,
                                                                     DataOutsideRoiCondition condition,
                                                                     Point offset)
            where TColor : struct, IColor
            where TDepth : new()
        {
            return BitmapMergeUtilities.GetResultingImage(source, pasteableModels, condition, offset);
        }
        /// <summary>
        /// A null or omitted details value becomes an empty string; for example,
        /// GetDefaultProcessResult(false) yields a FailProcessResult with empty Details.
        /// </summary>
        protected static IProcessResult GetDefaultProcessResult(bool result, string details = default)
            => result ? new PassProcessResult { Details = details ?? string.Empty } : new FailProcessResult { Details = details ?? string.Empty };
        /// <summary>
        /// With no preprocesses at all the null sequence falls through to false. Each morphological
        /// preprocess must have an "operation" parameter, otherwise GetPreprocessParamValue throws.
        /// </summary>
        protected static bool HasMorphologicalPreprocess(IProcessModel processModel, MorphologicalOperations operation)
        {
            return GetAllPreprocessOfType(processModel, PreprocessType.MorphologicalOperations)
                    ?.Any(preprocess => GetPreprocessParamValue<MorphologicalOperations>(preprocess, "operation")
                    .Equals(operation)) ?? false;
        }
        protected static Preprocess GenerateMorphologicalPreprocess(MorphologicalOperations operation, int kernelSize)
        {
            // The "operation" key matches the name HasMorphologicalPreprocess reads, so a
            // generated preprocess is recognized by that check.
            var preProcessParams = new Dictionary<string, object>
                {
                    { "operation", operation },
                    { "kernelSize", kernelSize }
                };
            return PreprocessVisionDbCatalog.GeneratePreprocess(PreprocessType.MorphologicalOperations, false, paramValues: preProcessParams);
        }
        protected static Image<TColor, TDepth> GetCannyImage<TColor, TDepth>(Image<TColor, TDepth> source, IEdgeDetectionParameters edgeDetectionParams)
            where TColor : struct, IColor
            where TDepth : new()
        {
            // Kernel size and both thresholds come straight from the parameter object, unchanged.
            return GALMEZAImaging.DetectEdgesCanny(source,
                    edgeDetectionParams.CannyKernelSize,
                    edgeDetectionParams.CannyLowerThreshold,
                    edgeDetectionParams.CannyUpperThreshold);
        }
        /// <summary>
        /// Objects whose BlobInfo is not a TShapeInfo are skipped, and the first match is returned.
        /// An empty collection, or one with no match, throws InvalidOperationException.
        /// </summary>
        protected static TShapeInfo GetFirstValidShapeInfo<TShapeInfo>(VisionObjectSet visionObjectSet, bool offseted)
            where TShapeInfo : class, IShapeInfo
        {
            var relevantCollection = offseted ? visionObjectSet.OffsetedObjects : visionObjectSet.LocalObjects;
            foreach (var visionObject in relevantCollection)
            {
                if (visionObject.BlobInfo is TShapeInfo shapeInfo)
                    return shapeInfo;
            }
            throw new InvalidOperationException($"Matching result data does not contain a valid shape info of type '{typeof(TShapeInfo).Name}'.");
        }
        #endregion
    }
}
