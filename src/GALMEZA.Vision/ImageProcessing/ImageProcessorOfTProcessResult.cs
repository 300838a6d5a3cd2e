/*
 * Provides a generic base for image processors that read a process model and produce a typed
 * result. The constructor converts the model's bitmap into Source and fills Parameters from the
 * model; subclasses then implement ProcessImage and assign ProcessResult. Static helpers read ROI
 * definitions and preprocess lists from the model, shift blob centers by an ROI's top-left corner,
 * look up and parse named preprocess parameters, and build morphology preprocesses.
 * HasMorphologicalPreprocess chains GetAllPreprocessOfType, GetPreprocessParamValue and
 * GetPreprocessParamValueObj, so their null and exception rules combine there.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Versioning;
using Emgu.CV;
using GALMEZA.Extensions;
using GALMEZA.Vision.Core.Helpers;
using GALMEZA.Vision.Core.ImageProcessing;
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.DB;
using GALMEZA.Vision.DB.Interfaces;
using GALMEZA.Vision.Managers;
using GALMEZA.Vision.Models;
using GALMEZA.Vision.Utilities;

namespace GALMEZA.Vision.ImageProcessing
{
    /// <summary>
    /// ProcessResult keeps its default value until a subclass assigns it, normally inside
    /// ProcessImage.
    /// </summary>
    [SupportedOSPlatform("Windows")]
    public abstract class ImageProcessor<TProcessParameters, TProcessResult, TColorIn, TDepthIn, TColorOut, TDepthOut>
        where TProcessParameters : IProcessParameters, new()
        where TProcessResult : IProcessResult
        where TColorIn : struct, IColor
        where TDepthIn : new()
        where TColorOut : struct, IColor
        where TDepthOut : new()
    {
        public abstract void ProcessImage();
        public IProcessModel ProcessModel { get; }
        /// <summary>
        /// Re-read from ProcessModel.Roi on every access, so it reflects the model's current
        /// definitions rather than a snapshot.
        /// </summary>
        public IEnumerable<IRoiDefinition> RoiDefinitions => ProcessModel.Roi.Definitions;
        public TProcessParameters Parameters { get; }
        public Image<TColorIn, TDepthIn> Source { get; }
        public VisionObjectManager VisionObjectManager { get; }
        public TProcessResult ProcessResult { get; protected set; }

        public ImageProcessor(IProcessModel processModel, VisionObjectManager vObjectManager)
        {
            if (processModel == null)
                throw new ArgumentNullException(nameof(processModel));

            // Source is produced once here, with the input color and depth types, after the null
            // check so the bitmap access cannot hit a null model.
            Source = processModel.Bitmap.ToImage<TColorIn, TDepthIn>();
            ProcessModel = processModel;
            // The new() constraint lets the base create the parameters object, which must exist
            // before LoadFromModel can fill it.
            Parameters = new TProcessParameters();
            Parameters.LoadFromModel(processModel);
            VisionObjectManager = vObjectManager;
        }

        /// <summary>
        /// Get the first found IRoiDefinition or null if not found.
        /// </summary>
        protected IRoiDefinition GetFirstOrDefaultRoiDefinition(ShapeType shapeType)
        {
            // Returns the first match in definition order, or null when no ROI has that shape
            // type.
            return RoiDefinitions.FirstOrDefault(r => r.RoiType.Equals(shapeType));
        }

        /// <summary>
        /// Add the offset of the Roi to all the elements in the collection
        /// </summary>
        protected static void UpdateRoiOffset(IEnumerable<VisionObject> vObjects, IRoiDefinition roi)
        {
            // A null ROI yields Point.Empty, so the centers are left unchanged; for example, a
            // center at (10,5) with an ROI rectangle at (100,40) becomes (110,45).
            var roiLoc = GetAbsoluteOffset(roi);
            foreach (var vObject in vObjects)
            {
                // Objects without blob info are skipped. Centers are changed in place, so calling
                // this twice on the same objects adds the offset twice.
                if (vObject.BlobInfo is null)
                    continue;

                var newX = vObject.BlobInfo.Center.X + roiLoc.X;
                var newY = vObject.BlobInfo.Center.Y + roiLoc.Y;
                vObject.BlobInfo.Center = new Point(newX, newY);
            }
        }

        /// <summary>
        /// Get the absolute offset of a given Roi. Returns empty if roi parameter is null.
        /// </summary>
        protected static Point GetAbsoluteOffset(IRoiDefinition roi)
        {
            if (roi != null)
                return roi.ToIntegerEnclosingRectangle().Location;

            return Point.Empty;
        }

        /// <summary>
        /// Pre processes the image if ApplyPreProcessing property is false in the given process model.
        /// </summary>
        protected static Image<TColorIn, TDepthIn> PreprocessImageWhenAllowed(IProcessModel processModel, Image<TColorIn, TDepthIn> source)
        {
            return processModel.ApplyPreprocessing ?
                    source : ImagePreProcessing.PreProcessChunk(source, processModel.Preprocesses);
        }

        /// <summary>
        /// Get all preprocess of the same type from the given ProcessModel.
        /// Returns null when the process model has no preprocesses.
        /// </summary>
        protected static IEnumerable<Preprocess> GetAllPreprocessOfType(IProcessModel processModel, PreprocessType preprocessType)
        {
            if (processModel == null)
                throw new ArgumentNullException(nameof(processModel));

            IEnumerable<Preprocess> preprocesses = processModel.Preprocesses;

            // An empty list returns null rather than an empty sequence, so callers must check for
            // both, as HasMorphologicalPreprocess does.
            if (!preprocesses.Any())
                return null;
            else if (preprocesses.Any(p => p.PreprocessMethod == null))
                throw new InvalidOperationException("At least on preprocess is missing its preprocess method.");

            // The result is a deferred query, evaluated each time a caller enumerates it.
            return processModel.Preprocesses.Where(p => p.PreprocessMethod.Type.Equals(preprocessType));
        }

        protected static PreprocessParamValue GetPreprocessParamValueObj(Preprocess preprocess, string paramName)
        {
            if (preprocess == null)
                throw new ArgumentNullException(nameof(preprocess));
            else if (string.IsNullOrWhiteSpace(paramName))
                throw new ArgumentException($"'{nameof(paramName)}' cannot be null or whitespace.", nameof(paramName));

            // Matches the key name exactly and case-sensitively; the first match wins, and null is
            // returned when none matches.
            return preprocess.PreprocessParamValues.FirstOrDefault(p => p.ParameterKey.Name.Equals(paramName, StringComparison.Ordinal));
        }

        protected static TValue GetPreprocessParamValue<TValue>(Preprocess preprocess, string paramName)
        {
            if (preprocess == null)
                throw new ArgumentNullException(nameof(preprocess));

            var ppValue = GetPreprocessParamValueObj(preprocess, paramName);

            // A missing parameter is an error here, unlike GetPreprocessParamValueObj, which
            // returns null.
            if (ppValue == null)
                throw new InvalidOperationException($"Could not find preprocess param value with name '{paramName}' for preprocess of type {preprocess.PreprocessMethod?.Type}.");

            // The stored value is converted to TValue with the Parse extension, so a value that
            // cannot be converted fails at this point.
            return ppValue.Value.Parse<TValue>();
        }

        /// <summary>
        /// Gives the same point as GetAbsoluteOffset but has no null guard, so a null ROI throws.
        /// </summary>
        protected static Point GetRoiOffset(IRoiDefinition annulusRoi)
        {
            return annulusRoi.ToIntegerEnclosingRectangle().Location;
        }

        /// <summary>
        /// Get an image output form an roi based on the condition of the image outside the roi given.
        /// </summary>
        protected static Image<TColor, TDepth> GetRoiCustomImage<TColor, TDepth>(
            IProcessModel processModel, IRoiDefinition roi,
            List<Preprocess> extraPreprocesses = null,
            DataOutsideRoiCondition roiCondition = DataOutsideRoiCondition.Hidden)
            where TColor : struct, IColor where TDepth : new()
        {
            if (processModel == null)
                throw new ArgumentNullException(nameof(processModel));
            else if (roi == null)
                throw new ArgumentNullException(nameof(roi));

            // Both the ROI condition and the extra preprocesses are passed through unchanged; the
            // condition defaults to Hidden.
            return ProcessRoiUtilities.GetPreprocessedImage<TColor, TDepth>(processModel, roi, roiCondition, extraPreprocesses);
        }

        /// <summary>
        /// Determines if the process model already has a morphological preprocess of the given operation.
        /// </summary>
        protected static bool HasMorphologicalPreprocess(IProcessModel processModel, MorphologicalOperations operation)
        {
            var imagePreprocesses = GetAllPreprocessOfType(processModel, PreprocessType.Morphology);

            if (imagePreprocesses == null || !imagePreprocesses.Any())
                return false;

            foreach (var preprocess in imagePreprocesses)
            {
                // Every morphology preprocess must carry an "operation" parameter, or
                // GetPreprocessParamValue throws; the loop stops at the first match.
                if (GetPreprocessParamValue<MorphologicalOperations>(preprocess, "operation").Equals(operation))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Generate a morphological preprocess based on the given operation an kernel size.
        /// </summary>
        protected static Preprocess GenerateMorphologicalPreprocess(MorphologicalOperations operation, int kernelSize)
        {
            // These key names match the "operation" key read by HasMorphologicalPreprocess, so a
            // generated preprocess is found by that check.
            var ppValues = new Dictionary<string, object>
            {
                {"operation", operation },
                {"kernelSize", kernelSize }
            };

            // With addDefaultParams false, only the two values above are supplied to the catalog.
            return PreprocessVisionDbCatalog.GeneratePreprocess(PreprocessType.Morphology, addDefaultParams: false, ppValues);
        }
    }
}
