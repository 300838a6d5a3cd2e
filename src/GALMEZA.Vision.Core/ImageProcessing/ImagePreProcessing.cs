/*
 * Runs a configurable chain of image operations over an Emgu CV image, either on the whole frame
 * or separately inside each region of interest. PreProcessImage converts the model's bitmap and,
 * when regions are defined, crops one chunk per region, sends each chunk through PreProcessChunk
 * and hands the chunks to a merge helper that rebuilds a full image. If the region set has a
 * rotation, the whole frame is rotated before cropping. PreProcessChunk walks the enabled steps in
 * Position order and sends each to a wrapper that reads its positional string parameters and calls
 * an image extension method. Each step's output becomes the next step's input, so step order
 * decides the result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.XImgproc;
using GALMEZA.Extensions;
using GALMEZA.Mathematics;
using GALMEZA.Utilities;
using GALMEZA.Vision.Core.Helpers;
using GALMEZA.Vision.Core.ImageProcessing;
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.Core.Managers;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.Core.Utilities;
using GALMEZA.Vision.Core.Utilities.ROI;
using GALMEZA.Vision.DB;
using GALMEZA.Vision.DB.Interfaces;
using Serilog;

namespace GALMEZA.Vision.ImageProcessing
{
    /// <summary>
    /// Marks the whole API as Windows-only for the platform compatibility analyzer. The class holds
    /// no state, so every call works only on the images and parameter lists passed in.
    /// </summary>
    [SupportedOSPlatform("Windows")]
    public static class ImagePreProcessing
    {
        /// <summary>
        /// Runs the synchronous pipeline on a thread-pool thread so the caller can await it without
        /// blocking, for example on a UI thread. Exceptions thrown by the pipeline reach the caller
        /// through the awaited task.
        /// </summary>
        public static async Task<Image<TColor, TDepth>> PreProcessImageAsync<TColor, TDepth>(IPreprocessModel preprocessModel, IImagePreprocessorServiceContainer serviceContainer = null)
            where TColor : struct, IColor
            where TDepth : new()
        {
            // Only the model is forwarded to PreProcessImage.
            return await Task.Run(() => PreProcessImage<TColor, TDepth>(preprocessModel));
        }

        /// <summary>
        /// Produces the processed image for a model. With no regions, the whole frame goes through
        /// the step chain once. With regions, each region is cropped, processed on its own and
        /// merged back into a full-size image according to the model's mask application setting.
        /// </summary>
        public static Image<TColor, TDepth> PreProcessImage<TColor, TDepth>(IPreprocessModel optionsModel, IImagePreprocessorServiceContainer serviceContainer = null)
            where TColor : struct, IColor
            where TDepth : new()
        {
            // A null model is rejected before its bitmap or regions are touched.
            if (optionsModel == null)
            {
                throw new ArgumentNullException(nameof(optionsModel));
            }

            // Converts the model's bitmap into the requested color and depth. Every later step,
            // including rotation and cropping, works on this converted image rather than on the
            // model's bitmap.
            var bitmapToProcess = optionsModel.Bitmap.ToImage<TColor, TDepth>();
            // The size is taken from the model's bitmap before any rotation, so every cropped
            // chunk records the original frame dimensions even when the working image is rotated.
            var bitmapOriginalSize = optionsModel.Bitmap.Size;
            // With an empty region list the whole image is processed as one chunk. That image is
            // the return value, so this path does not reach the disposal in the finally block
            // below.
            if (!optionsModel.Roi.Definitions.Any())
            {
                return PreProcessChunk<TColor, TDepth>(bitmapToProcess, optionsModel.Preprocesses);
            }

            var listWithProcessedChunks = new List<ICroppedRoiModel<TColor, TDepth>>();

            // The region set's offset is stored with each chunk so the merge can place the chunk
            // back at the right position.
            var offset = optionsModel.Roi.Offset;

            // Rotations whose magnitude is below RoiMaskUtilities.MinAllowedRotation are handled
            // as no rotation and go through the per-region crop branch.
            var rotation = optionsModel.Roi.Rotation;
            if (Math.Abs(rotation) >= RoiMaskUtilities.MinAllowedRotation)
            {
                // Replaces the working image with its rotated result; the using block disposes the
                // image that was held before, so from here on only the rotated image is owned and
                // later disposed.
                using (var unrotated = bitmapToProcess) bitmapToProcess = unrotated.ImageRotation(rotation);
                // One manager serves every region in this branch. Each SetNewRoi call moves it to
                // the next region of the same rotated image.
                using (var imgRoiManager = new ImageRoiManager<TColor, TDepth>(bitmapToProcess))//Rotates bitmap instead of ROIs
                {
                    // Regions are processed in list order, and their chunks are stored in that
                    // order for the merge.
                    foreach (var roi in optionsModel.Roi.Definitions)
                    {
                        // Inside this branch, a region type that does not implement IRotatableRoi
                        // is rejected once the magnitude of the rotation is strictly greater than
                        // the minimum. The exception stops the whole call, so no partial merge is
                        // produced.
                        if (Math.Abs(rotation) > RoiMaskUtilities.MinAllowedRotation && roi is not IRotatableRoi)
                        {
                            throw new InvalidOperationException($"Rotation is different from zero but ROI type \"{roi.RoiType}\" is not a valid rotatable ROI.");
                        }

                        //Crop Bitmap from origin & dimensions
                        imgRoiManager.SetNewRoi(roi, roiOffset: optionsModel.Roi.Offset, roiRotation: optionsModel.Roi.Rotation);

                        // The manager's region-only view is processed with the same step list used
                        // for every region. The region is passed along because the bitwise step
                        // may crop a second image with it.
                        var roiImgChunk = PreProcessChunk<TColor, TDepth>(imgRoiManager.RoiOnlyImage, optionsModel.Preprocesses, roi);
                        // The chunk is stored with its region, the pre-rotation frame size and the
                        // offset, which is everything the merge needs to position it.
                        listWithProcessedChunks.Add(new CroppedRoiModel<TColor, TDepth>(roiImgChunk, roi, bitmapOriginalSize, offset));
                    }
                }
            }
            else //rotation is zero. Crops ROIs instead of the bitmap.
            {
                // Unrotated path: a new manager is built for each region rather than one shared
                // manager.
                foreach (var roi in optionsModel.Roi.Definitions)
                {
                    // Each manager receives its own clone of the full image, so cropping or
                    // processing one region leaves bitmapToProcess untouched. That image is still
                    // needed as the base for the final merge.
                    using (var imgRoiManager = new ImageRoiManager<TColor, TDepth>(bitmapToProcess.Clone(), roi, optionsModel.Roi.Offset, optionsModel.Roi.Rotation, true)) //this buffer is meant to be processed, that is why isProcessingBuffer = true
                    {
                        // Takes a copy of only the region's pixels, so the step chain works on a
                        // separate chunk while the manager's buffer stays as cropped.
                        var roiImgChunk = imgRoiManager.GetRoiOnlyCopy();

                        // The region is forwarded so that region-aware steps such as the bitwise
                        // operation can crop matching data from a second image.
                        roiImgChunk = PreProcessChunk(roiImgChunk, optionsModel.Preprocesses, roi);

                        listWithProcessedChunks.Add(new CroppedRoiModel<TColor, TDepth>(roiImgChunk, roi, bitmapOriginalSize, offset));
                    }
                }
            }

            // The merge gets the processed chunks, the mask application mode and the working
            // full-size image, which is rotated here if the rotated branch ran.
            try
            {
                return BitmapMergeUtilities.MergeProcessedRoiResultsImage<TColor, TDepth>(listWithProcessedChunks, optionsModel.Roi.MaskApplication, bitmapToProcess);
            }
            finally
            {
                // The finally block runs whether the merge succeeds or throws. It empties the
                // chunk list and disposes the working full-size image, which the merge call is
                // therefore expected not to return as its result.
                listWithProcessedChunks.Clear();
                bitmapToProcess.Dispose();
            }
        }

        /// <summary>
        /// Applies the enabled steps to one image in ascending Position order. Each step receives
        /// the previous step's output. When there are no steps or none is enabled, the same image
        /// instance is returned untouched, which callers receive as their result.
        /// </summary>
        internal static Image<TColor, TDepth> PreProcessChunk<TColor, TDepth>(Image<TColor, TDepth> sourceImage, IEnumerable<Preprocess> preprocesses, IRoiDefinition roi = null)
            where TColor : struct, IColor
            where TDepth : new()
        {
            // Short-circuits before any ordering work. For example, three steps that are all
            // disabled return sourceImage as is.
            if (preprocesses == null || !preprocesses.Any(x => x.IsEnabled))
            {
                return sourceImage;
            }

            // Steps are sorted by Position on every call, so the order of the stored collection
            // does not matter. Steps with equal Position keep their stored relative order, because
            // OrderBy is a stable sort.
            foreach (var preprocess in preprocesses.OrderBy(x => x.Position))
            {
                // Disabled steps and steps with no parameter collection are skipped without error,
                // and the chain continues with the current image.
                if (!preprocess.IsEnabled || preprocess.PreprocessParamValues == null)
                {
                    continue;
                }

                // Parameters are sorted by their definition's Position, and every wrapper below
                // reads them by index. Index 0 is therefore the lowest-positioned parameter, and a
                // step with too few parameters fails with an index error inside its wrapper.
                var paramList = preprocess.PreprocessParamValues.OrderBy(x => x.PreprocessParameter.Position).ToList();

                try
                {
                    // Each case replaces sourceImage with the step's result. Any step can change
                    // the image's content, size or channel layout, which the next step then
                    // receives.
                    switch (preprocess.PreprocessMethod.Type)
                    {
                        // A None step leaves the image unchanged.
                        case PreprocessType.None:
                            break;
                        case PreprocessType.ExtractPlane:
                            sourceImage = ExtractPlane(sourceImage, paramList);
                            break;
                        case PreprocessType.ToGrayscale:
                            sourceImage = ToGrayscale(sourceImage);
                            break;
                        case PreprocessType.Binarize:
                            sourceImage = BinarizeImage(sourceImage, paramList);
                            break;
                        case PreprocessType.SetBrightnessContrastGamma:
                        case PreprocessType.SetBrightnessContrastGamma_Clone:
                            // Both the plain and the _Clone type share one wrapper. The boolean is
                            // true only for the _Clone type, which selects the legacy extension.
                            sourceImage = SetBrightnessContrastGamma(sourceImage, paramList, preprocess.PreprocessMethod.Type == PreprocessType.SetBrightnessContrastGamma_Clone);
                            break;
                        case PreprocessType.SetBrightnessContrastGammaPerChannel:
                        case PreprocessType.SetBrightnessContrastGammaPerChannel_Clone:
                            // Same pairing as above: the _Clone type maps to the legacy
                            // per-channel extension.
                            sourceImage = SetBrightnessContrastGammaPerChannel(sourceImage, paramList, preprocess.PreprocessMethod.Type == PreprocessType.SetBrightnessContrastGammaPerChannel_Clone);
                            break;
                        case PreprocessType.Denoise:
                            sourceImage = Denoise(sourceImage, paramList);
                            break;
                        case PreprocessType.AdaptiveFilterDenoise:
                            sourceImage = AdaptiveFilterDenoise(sourceImage, paramList);
                            break;
                        case PreprocessType.BilateralFilterDenoise:
                            sourceImage = BilateralFilterDenoise(sourceImage, paramList);
                            break;
                        case PreprocessType.SelectBitwiseOperation:
                            // This is the only step that receives the region, so it can crop its
                            // second image to the same region as the chunk.
                            sourceImage = SelectBitwiseOperation(sourceImage, paramList, roi);
                            break;
                        case PreprocessType.SelectMorphoOperation:
                            sourceImage = SelectMorphoOperation(sourceImage, paramList);
                            break;
                        case PreprocessType.SelectComparisonOperation:
                            sourceImage = SelectComparisonOperation(sourceImage, paramList);
                            break;
                        case PreprocessType.SelectMathOperation:
                            sourceImage = SelectMathematicalOperation(sourceImage, paramList);
                            break;
                        case PreprocessType.SelectAdvancedMorphoOperation:
                            sourceImage = SelectAdvancedMorphoOperation(sourceImage, paramList);
                            break;
                        case PreprocessType.SelectEdgeDetectionOperation:
                            sourceImage = SelectEdgeDetectionOperation(sourceImage, paramList);
                            break;
                        case PreprocessType.SelectTransformImage:
                            sourceImage = SelectTransformImage(sourceImage, paramList);
                            break;
                        case PreprocessType.Sharpen:
                            sourceImage = ApplySharpenImage(sourceImage, paramList);
                            break;
                        case PreprocessType.HistogramEqualization:
                            sourceImage = ApplyHistogramEqualization(sourceImage, paramList);
                            break;
                        case PreprocessType.SetColorThreshold:
                            sourceImage = SetColorThreshold(sourceImage, paramList);
                            break;
                        case PreprocessType.SetGrayThreshold:
                            sourceImage = SetGrayThreshold(sourceImage, paramList);
                            break;
                        case PreprocessType.SetThinning:
                            sourceImage = SetThinning(sourceImage, paramList);
                            break;
                        case PreprocessType.LocalVarianceThreshold:
                            sourceImage = LocalVarianceThreshold(sourceImage, paramList);
                            break;
                        case PreprocessType.Normalize:
                            sourceImage = NormalizeMinMax(sourceImage, paramList);
                            break;
                        case PreprocessType.HysteresisThreshold:
                            sourceImage = ApplyHysteresisThreshold(sourceImage, paramList);
                            break;
                        case PreprocessType.AdaptiveThreshold:
                            sourceImage = ApplyAdaptiveThreshold(sourceImage, paramList);
                            break;
                        case PreprocessType.AdaptiveHistogramEqualization:
                            sourceImage = ApplyAdaptiveHistogramEqualization(sourceImage, paramList);
                            break;
                        case PreprocessType.SkewCorrection:
                            sourceImage = ApplySkewCorrection(sourceImage, paramList);
                            break;
                        case PreprocessType.UnsharpMasking:
                            sourceImage = UnsharpMasking(sourceImage, paramList);
                            break;
                        case PreprocessType.DCTDenoise:
                            sourceImage = DctDenoise(sourceImage, paramList);
                            break;
                        default:
                            // An unrecognized step type fails the whole chain. It is caught below,
                            // printed and rethrown like any other step error.
                            throw new NotImplementedException("Preprocess method not implemented.");
                    }
                }
                catch (Exception ex)
                {
                    // The message is written to the console, and the bare throw then rethrows the
                    // same exception with its original stack trace. Callers see exactly what the
                    // step threw.
                    Console.WriteLine(ex.Message);
                    throw;
                }
            }

            return sourceImage;
        }

        #region Preprocesses.
        /// <summary>
        /// Parameter 0 names a BackplaneType enum member. The extracted plane is converted back to
        /// the pipeline's color and depth so the next step receives the same image type.
        /// </summary>
        static Image<TColor, TDepth> ExtractPlane<TColor, TDepth>(Image<TColor, TDepth> bitmap, List<PreprocessParamValue> paramList)
            where TColor : struct, IColor
            where TDepth : new()
        {
            var planeType = EnumUtilities.ParseEnum<BackplaneType>(paramList[0].Value);
            return bitmap.ExtractBackplane(planeType).Convert<TColor, TDepth>();
        }

        /// <summary>
        /// The grayscale result is converted back to the caller's color and depth, keeping the
        /// pipeline's image type while the content becomes gray.
        /// </summary>
        static Image<TColor, TDepth> ToGrayscale<TColor, TDepth>(Image<TColor, TDepth> source)
            where TColor : struct, IColor
            where TDepth : new()
        {
            return source.GetGrayscaleImage().Convert<TColor, TDepth>();
        }

        /// <summary>
        /// Parameters are read in this order: brightness as an integer, then contrast and gamma as
        /// decimals. int.Parse and double.Parse use the current culture's number format, so the
        /// stored text has to match it.
        /// </summary>
        static Image<TColor, TDepth> SetBrightnessContrastGamma<TColor, TDepth>(Image<TColor, TDepth> bitmap, List<PreprocessParamValue> paramList, bool isLegacy)
            where TColor : struct, IColor
            where TDepth : new()
        {
            var brightness = int.Parse(paramList[0].Value);
            var contrast = double.Parse(paramList[1].Value);
            var gamma = double.Parse(paramList[2].Value);

            // isLegacy is true only when the step type is the _Clone variant. In that case the
            // legacy extension computes the result.
            if (!isLegacy)
            {
                return bitmap.SetImageBCG(brightness, contrast, gamma);
            }
            return bitmap.SetImageBCGLegacy(brightness, contrast, gamma);
        }

        /// <summary>
        /// Reads nine parameters in three triples of brightness, contrast and gamma. Indices 0 to 2
        /// form the overall triple, 3 to 5 the red triple and 6 to 8 the green triple, and all nine
        /// are passed through in that order.
        /// </summary>
        static Image<TColor, TDepth> SetBrightnessContrastGammaPerChannel<TColor, TDepth>(Image<TColor, TDepth> bitmap, List<PreprocessParamValue> paramList, bool isLegacy)
            where TColor : struct, IColor
            where TDepth : new()
        {
            var brightness = int.Parse(paramList[0].Value);
            var contrast = double.Parse(paramList[1].Value);
            var gamma = double.Parse(paramList[2].Value);

            var brightnessRed = int.Parse(paramList[3].Value);
            var contrastRed = double.Parse(paramList[4].Value);
            var gammaRed = double.Parse(paramList[5].Value);

            var brightnessGreen = int.Parse(paramList[6].Value);
            var contrastGreen = double.Parse(paramList[7].Value);
            var gammaGreen = double.Parse(paramList[8].Value);

            // As in the single-triple version, only the _Clone step type reaches the legacy
            // extension.
            if (!isLegacy)
            {
                return bitmap.SetImageBCGPerChannel(
                    brightness, contrast, gamma,
                    brightnessRed, contrastRed, gammaRed,
                    brightnessGreen, contrastGreen, gammaGreen);
            }
            return bitmap.SetImageBCGPerChannelLegacy(
                    brightness, contrast, gamma,
                    brightnessRed, contrastRed, gammaRed,
                    brightnessGreen, contrastGreen, gammaGreen);
        }

        /// <summary>
        /// Parameter 0 is the integer threshold, parameter 1 the preserveThreshold flag and
        /// parameter 2 the truncate flag.
        /// </summary>
        static Image<TColor, TDepth> BinarizeImage<TColor, TDepth>(Image<TColor, TDepth> image, List<PreprocessParamValue> paramList)
            where TColor : struct, IColor
            where TDepth : new()
        {
            // The threshold is held in a local because Binarize takes it by reference. Any value
            // written back is discarded once this method returns.
            var threshold = int.Parse(paramList[0].Value);

            // The binarized result is converted back to the pipeline's color and depth.
            return image.Binarize(ref threshold, preserveThreshold: bool.Parse(paramList[1].Value), truncate: bool.Parse(paramList[2].Value)).Convert<TColor, TDepth>();
        }

        /// <summary>
        /// Parameter layout: 0 the BitwiseOperation name, 1 the second image's file path, 2 whether
        /// to use a constant pixel value instead of that image, and 3 to 5 the red, green and blue
        /// bytes of that constant.
        /// </summary>
        static Image<TColor, TDepth> SelectBitwiseOperation<TColor, TDepth>(Image<TColor, TDepth> bitmap, List<PreprocessParamValue> paramList, IRoiDefinition roi)
            where TColor : struct, IColor
            where TDepth : new()
        {
            var operation = EnumUtilities.ParseEnum<BitwiseOperation>(paramList[0].Value);
            var path = paramList[1].Value;
            var usePixelValue = paramList[2].Value.Parse<bool>();

            var red = paramList[3].Value.Parse<byte>();
            var green = paramList[4].Value.Parse<byte>();
            var blue = paramList[5].Value.Parse<byte>();

            return ApplyImageBitwiseOperation(bitmap, operation, path, usePixelValue, red, green, blue, roi);
        }

        /// <summary>
        /// Combines the image with either a second image loaded from disk or a constant color. A
        /// NOT needs neither. For example, LogicalAND with usePixelValue true and colors 255, 0, 0
        /// skips every file check and calls the three-value AND, even when the path is empty.
        /// </summary>
        static Image<TColor, TDepth> ApplyImageBitwiseOperation<TColor, TDepth>(Image<TColor, TDepth> image, BitwiseOperation operation, string pathToSecondBitmap, bool usePixelValue, byte red, byte green, byte blue, IRoiDefinition roi)
            where TColor : struct, IColor
            where TDepth : new()
        {
            if (image == null)
            {
                throw new ArgumentNullException(nameof(image));
            }

            // The three checks below apply only when a second image will actually be loaded, which
            // means the operation is not NOT and no constant pixel value is used. They run in
            // order: empty path, then missing file, then non-image path.
            if (string.IsNullOrEmpty(pathToSecondBitmap) && operation != BitwiseOperation.LogicalNot && !usePixelValue)
            {
                throw new ArgumentNullException(nameof(pathToSecondBitmap), "Second image path is empty.");
            }

            if (File.Exists(pathToSecondBitmap) == false && operation != BitwiseOperation.LogicalNot && !usePixelValue)
            {
                throw new InvalidOperationException("File does not exist");
            }

            if (pathToSecondBitmap.IsImageFilepath() == false && operation != BitwiseOperation.LogicalNot && !usePixelValue)
            {
                throw new InvalidOperationException("File is not a valid image.");
            }

            Image<TColor, TDepth> newBitmap = null;

            try
            {
                // With a region, the second image is cropped through its own manager with the same
                // region, so its size matches the chunk being processed. Rotated regions are
                // cropped automatically.
                if (roi != null && operation != BitwiseOperation.LogicalNot && !usePixelValue)
                {
                    // The loaded image is handed to a manager configured as a processing buffer.
                    // Only the region-only copy is kept after the manager's using block ends.
                    using (var imgRoiManager = new ImageRoiManager<TColor, TDepth>(new Image<TColor, TDepth>(pathToSecondBitmap), roi, isProcessingBuffer: true, autoCropRotatedRoi: true))
                    {
                        newBitmap = imgRoiManager.GetRoiOnlyCopy();
                    }
                }
                else if (operation != BitwiseOperation.LogicalNot && !usePixelValue)
                {
                    // Without a region, the whole second image is loaded and used at its file
                    // size.
                    newBitmap = new Image<TColor, TDepth>(pathToSecondBitmap);
                }
            }
            catch (Exception ex)
            {
                // Load or crop failures are wrapped in an exception that names this step, with the
                // original error kept as the inner exception.
                throw new Exception("Cannot create new bitmap for the Bitwise preprocess", ex);
            }

            Image<TColor, TDepth> result;
            // For every binary case, usePixelValue chooses between the three-value overload and
            // the image overload. newBitmap is non-null whenever the image overload is taken.
            switch (operation)
            {
                case BitwiseOperation.LogicalAND:
                    result = usePixelValue ? image.ImageBitwiseAND(red, green, blue) : image.ImageBitwiseAND(newBitmap);
                    break;

                case BitwiseOperation.LogicalNAND:
                    result = usePixelValue ? image.ImageBitwiseNAND(red, green, blue) : image.ImageBitwiseNAND(newBitmap);
                    break;

                case BitwiseOperation.LogicalOR:
                    result = usePixelValue ? image.ImageBitwiseOR(red, green, blue) : image.ImageBitwiseOR(newBitmap);
                    break;

                case BitwiseOperation.LogicalNOR:
                    result = usePixelValue ? image.ImageBitwiseNOR(red, green, blue) : image.ImageBitwiseNOR(newBitmap);
                    break;

                case BitwiseOperation.LogicalXOR:
                    result = usePixelValue ? image.ImageBitwiseXOR(red, green, blue) : image.ImageBitwiseXOR(newBitmap);
                    break;

                case BitwiseOperation.LogicalXNOR:
                    result = usePixelValue ? image.ImageBitwiseXNOR(red, green, blue) : image.ImageBitwiseXNOR(newBitmap);
                    break;

                case BitwiseOperation.LogicalNot:
                    // NOT is unary: it ignores both the second image and the constant color.
                    result = image.ImageBitwiseNOT();
                    break;

                case BitwiseOperation.LogicalDifference:
                    result = usePixelValue ? image.ImageBitwiseLogicalDifference(red, green, blue) : image.ImageBitwiseLogicalDifference(newBitmap);
                    break;

                default:
                    throw new InvalidOperationException($"{operation} was not recognized as a BitwiseOperation parameter");
            }

            // The second image, or its cropped copy, is disposed after the result has been
            // produced. The null-conditional call covers the NOT and constant-color paths, where
            // nothing was loaded.
            newBitmap?.Dispose();
            return result;
        }

        /// <summary>
        /// Parameters in order: d as an integer, then sigmaColor and sigmaSpace as decimals, passed
        /// straight to the bilateral filter extension.
        /// </summary>
        static Image<TColor, TDepth> BilateralFilterDenoise<TColor, TDepth>(Image<TColor, TDepth> sourceImage, List<PreprocessParamValue> paramList)
            where TColor : struct, IColor
            where TDepth : new()
        {
            if (sourceImage == null)
            {
                throw new ArgumentNullException(nameof(sourceImage));
            }

            var d = paramList[0].Value.Parse<int>();
            var sigmaColor = paramList[1].Value.Parse<double>();
            var sigmaSpace = paramList[2].Value.Parse<double>();

            return sourceImage.ImageDenoiseBilateralFilter(d, sigmaColor, sigmaSpace);
        }

        /// <summary>
        /// Parameter 0 is the kernel size and parameter 1 names the BlurFilterIntensity used to
        /// pick the filter.
        /// </summary>
        static Image<TColor, TDepth> Denoise<TColor, TDepth>(Image<TColor, TDepth> sourceImage, List<PreprocessParamValue> paramList)
            where TColor : struct, IColor
            where TDepth : new()
        {
            var kernelSize = paramList[0].Value.Parse<int>();
            var filter = EnumUtilities.ParseEnum<BlurFilterIntensity>(paramList[1].Value);

            return DenoiseImage(sourceImage, filter, kernelSize);
        }

        /// <summary>
        /// Picks one of three blur filters by enum value, and each receives the same kernel size.
        /// Any other enum value throws an exception naming the filter.
        /// </summary>
        static Image<TColor, TDepth> DenoiseImage<TColor, TDepth>(Image<TColor, TDepth> sourceImage, BlurFilterIntensity filter, int kernelSize)
            where TColor : struct, IColor
            where TDepth : new()
        {
            if (sourceImage == null)
            {
                throw new ArgumentNullException(nameof(sourceImage));
            }

            switch (filter)
            {
                case BlurFilterIntensity.Gaussian:
                    return sourceImage.DenoiseGaussianFilterImage(kernelSize);

                case BlurFilterIntensity.NormalizedBox:
                    return sourceImage.DenoiseNormalizedBoxFilterImage(kernelSize);

                case BlurFilterIntensity.Median:
                    return sourceImage.DenoiseMedianFilterImage(kernelSize);

                default:
                    throw new InvalidOperationException($"Blur filter not defined. {filter}.");
            }
        }

        /// <summary>
        /// Parameters are stored as kernel size, filter strength and search window, in that order.
        /// They are passed on by name to the dispatcher below.
        /// </summary>
        static Image<TColor, TDepth> AdaptiveFilterDenoise<TColor, TDepth>(Image<TColor, TDepth> sourceImage, List<PreprocessParamValue> paramList)
            where TColor : struct, IColor
            where TDepth : new()
        {
            var kernelSize = paramList[0].Value.Parse<int>();
            var filterStrength = paramList[1].Value.Parse<int>();
            var searchWindow = paramList[2].Value.Parse<int>();

            return AdaptiveDenoiseFilterImage(sourceImage, kernelSize, filterStrength, searchWindow);
        }

        /// <summary>
        /// Chooses the non-local-means variant by channel count. An image with one channel, or
        /// fewer, uses the grayscale variant and is converted back to the pipeline's type. Any
        /// multi-channel image uses the colored variant directly.
        /// </summary>
        public static Image<TColor,TDepth> AdaptiveDenoiseFilterImage<TColor, TDepth>(Image<TColor, TDepth> sourceImage, int kernelSize, int filterStrength, int searchWindow)
            where TColor : struct, IColor
            where TDepth : new()
        {
            if (sourceImage == null)
            {
                throw new ArgumentNullException(nameof(sourceImage));
            }

            if (sourceImage.NumberOfChannels <= 1)
            {
                // The extension takes filter strength first, so the arguments go out in the order
                // strength, kernel size, search window, which differs from the stored parameter
                // order.
                return sourceImage.NonLocalMeanDenoisingGrayscale(filterStrength, kernelSize, searchWindow).Convert<TColor, TDepth>();
            }
            return sourceImage.NonLocalMeanDenoisingColored(filterStrength, kernelSize, searchWindow);
        }

        /// <summary>
        /// Parameter 0 names the morphological operation, parameter 1 is the kernel size and
        /// parameter 2 the iteration count, both parsed with int.Parse.
        /// </summary>
        static Image<TColor, TDepth> SelectMorphoOperation<TColor, TDepth>(Image<TColor, TDepth> source, List<PreprocessParamValue> paramList)
            where TColor : struct, IColor
            where TDepth : new()
        {
            var morphoOp = EnumUtilities.ParseEnum<MorphologicalOperations>(paramList[0].Value);
            var kernelSize = int.Parse(paramList[1].Value);
            var iterations = int.Parse(paramList[2].Value);

            return ApplyMorphoOperation(source, morphoOp, kernelSize, iterations);
        }

        /// <summary>
        /// Dispatches to one extension per MorphologicalOperations member. Most of them receive
        /// both kernel size and iterations, and an undefined member throws NotSupportedException.
        /// </summary>
        public static Image<TColor, TDepth> ApplyMorphoOperation<TColor, TDepth>(Image<TColor, TDepth> source, MorphologicalOperations operation, int kernelSize, int iterations)
            where TColor : struct, IColor
            where TDepth : new()
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            switch (operation)
            {
                case MorphologicalOperations.Dilation:
                    return source.ImageDilatation(kernelSize, iterations);

                case MorphologicalOperations.Erosion:
                    return source.ImageErosion(kernelSize, iterations);

                case MorphologicalOperations.RemoveWhiteNoise:
                    return source.RemoveWhiteNoise(kernelSize, iterations);

                case MorphologicalOperations.RemoveBlackNoise:
                    return source.RemoveBlackNoise(kernelSize, iterations);

                case MorphologicalOperations.MorphologicalGradient:
                    return source.MorphologicalGradient(kernelSize, iterations);

                case MorphologicalOperations.MorphologicalHitOrMiss:
                    // Hit-or-miss takes only the iteration count, and its output is converted back
                    // to the pipeline's color and depth.
                    return source.MorphologicalHitOrMiss(iterations).Convert<TColor, TDepth>();

                case MorphologicalOperations.MorphologicalTopHat:
                    return source.MorphologicalTopHat(kernelSize, iterations);

                case MorphologicalOperations.MorphologicalBlackHat:
                    return source.MorphologicalBlackHat(kernelSize, iterations);

                default:
                    throw new NotSupportedException($"Morphological Operation <{operation}> is not defined.");
            }
        }

        /// <summary>
        /// Parameter 0 names the ComparisonOperation and parameters 1 to 3 give the red, green and
        /// blue reference values. byte.Parse throws an OverflowException for text outside 0 to 255,
        /// such as "256".
        /// </summary>
        static Image<TColor, TDepth> SelectComparisonOperation<TColor, TDepth>(Image<TColor, TDepth> bitmap, List<PreprocessParamValue> paramList)
            where TColor : struct, IColor
            where TDepth : new()
        {
            var operation = EnumUtilities.ParseEnum<ComparisonOperation>(paramList[0].Value);
            var redValue = byte.Parse(paramList[1].Value);
            var greenValue = byte.Parse(paramList[2].Value);
            var blueValue = byte.Parse(paramList[3].Value);

            return ApplyImageComparison(bitmap, operation, redValue, greenValue, blueValue);
        }

        /// <summary>
        /// Dispatches to one comparison extension per operation, and each receives the same three
        /// channel values. Unrecognized operations throw an exception that names the value.
        /// </summary>
        static Image<TColor, TDepth> ApplyImageComparison<TColor, TDepth>(Image<TColor, TDepth> bitmap, ComparisonOperation operation, byte redValue, byte greenValue, byte blueValue)
            where TColor : struct, IColor
            where TDepth : new()
        {
            if (bitmap == null)
            {
                throw new ArgumentNullException(nameof(bitmap));
            }

            Image<TColor, TDepth> result;
            switch (operation)
            {
                case ComparisonOperation.ValueLess:
                    result = bitmap.ImageComparisonValueLess(redValue, greenValue, blueValue);
                    break;

                case ComparisonOperation.ValueLessOrEqual:
                    result = bitmap.ImageComparisonValueLessOrEqual(redValue, greenValue, blueValue);
                    break;

                case ComparisonOperation.ValueEqual:
                    result = bitmap.ImageComparisonValueEqual(redValue, greenValue, blueValue);
                    break;

                case ComparisonOperation.ValueGreaterOrEqual:
                    result = bitmap.ImageComparisonValueGreaterOrEqual(redValue, greenValue, blueValue);
                    break;

                case ComparisonOperation.ValueGreater:
                    result = bitmap.ImageComparisonValueGreater(redValue, greenValue, blueValue);
                    break;

                default:
                    throw new InvalidOperationException($"{operation} was not recognized as a ComparisonOperation parameter");
            }

            return result;
        }

        /// <summary>
        /// Parameter 0 names the MathOperation, and parameters 1 to 3 are parsed as decimals so the
        /// power operations can use fractional exponents.
        /// </summary>
        static Image<TColor, TDepth> SelectMathematicalOperation<TColor, TDepth>(Image<TColor, TDepth> bitmap, List<PreprocessParamValue> paramList)
            where TColor : struct, IColor
            where TDepth : new()
        {
            var operation = EnumUtilities.ParseEnum<MathOperation>(paramList[0].Value);
            var redValue = double.Parse(paramList[1].Value);
            var greenValue = double.Parse(paramList[2].Value);
            var blueValue = double.Parse(paramList[3].Value);

            return ApplyMathematicalOperator(bitmap, operation, redValue, greenValue, blueValue);
        }

        /// <summary>
        /// Arithmetic operations receive the channel values cast to byte, which drops the fraction;
        /// for example 12.7 becomes 12. Only PowX and Pow1X receive the full decimal values. Every
        /// case either assigns result or throws, so the null initialization is never returned.
        /// </summary>
        static Image<TColor, TDepth> ApplyMathematicalOperator<TColor, TDepth>(Image<TColor, TDepth> bitmap, MathOperation operation, double redValue, double greenValue, double blueValue)
            where TColor : struct, IColor
            where TDepth : new()
        {
            if (bitmap == null)
            {
                throw new ArgumentNullException(nameof(bitmap));
            }

            Image<TColor, TDepth> result = null;

            switch (operation)
            {
                //Add
                case MathOperation.Addition:
                    result = bitmap.ImageAddValue((byte)redValue, (byte)greenValue, (byte)blueValue);
                    break;
                //Subtract
                case MathOperation.Subtraction:
                    result = bitmap.ImageSubtractValue((byte)redValue, (byte)greenValue, (byte)blueValue);
                    break;
                //Avg
                case MathOperation.Average:
                    result = bitmap.ImageAverageValue((byte)redValue, (byte)greenValue, (byte)blueValue);
                    break;
                //Divide
                case MathOperation.Division:
                    result = bitmap.ImageDivideValue((byte)redValue, (byte)greenValue, (byte)blueValue);
                    break;
                //Max
                case MathOperation.Maximum:
                    result = bitmap.ImageMaxValue((byte)redValue, (byte)greenValue, (byte)blueValue);
                    break;
                //Min
                case MathOperation.Minimum:
                    result = bitmap.ImageMinValue((byte)redValue, (byte)greenValue, (byte)blueValue);
                    break;
                //Mod
                case MathOperation.Modulo:
                    result = bitmap.ImageModuloValue((byte)redValue, (byte)greenValue, (byte)blueValue);
                    break;
                //Multiplication
                case MathOperation.Multiplication:
                // Multiplication and Product are handled identically.
                case MathOperation.Product:
                    result = bitmap.ImageMultiplyValue((byte)redValue, (byte)greenValue, (byte)blueValue);
                    break;
                //Logarithm
                case MathOperation.Log:
                    // Log, Exp and Sqrt ignore the three channel values entirely.
                    result = bitmap.ImageLogarithm();
                    break;
                //Exponential
                case MathOperation.Exp:
                    result = bitmap.ImageExponential();
                    break;
                //Power2
                case MathOperation.Power2:
                    // Power2 always squares every channel and ignores the parsed values.
                    result = bitmap.ImagePowerX(2, 2, 2);
                    break;
                //Sqrt
                case MathOperation.Sqrt:
                    result = bitmap.ImageSquareRoot();
                    break;
                //PowerX
                case MathOperation.PowX:
                    result = bitmap.ImagePowerX(redValue, greenValue, blueValue);
                    break;
                //Power1X
                case MathOperation.Pow1X:
                    result = bitmap.ImagePower1X(redValue, greenValue, blueValue);
                    break;
                default:
                    throw new InvalidOperationException($"{operation} was not recognized as a MathematicalOperation parameter");
            }

            return result;
        }

        /// <summary>
        /// Parameter layout: 0 the operation name, 1 ApplyCanny, 2 KernelSize, 3 BlobAreaLimit, 4
        /// and 5 the lower and upper Canny thresholds, and 6 the ContourType name.
        /// </summary>
        static Image<TColor, TDepth> SelectAdvancedMorphoOperation<TColor, TDepth>(Image<TColor, TDepth> bitmap, List<PreprocessParamValue> paramList)
            where TColor : struct, IColor
            where TDepth : new()
        {
            var operation = EnumUtilities.ParseEnum<AdvancedMorphoOperation>(paramList[0].Value);
            var advMorpho = new AdvancedMorphSettings()
            {
                ApplyCanny = paramList[1].Value.Parse<bool>(),
                KernelSize = paramList[2].Value.Parse<int>(),
                BlobAreaLimit = paramList[3].Value.Parse<int>(),
                CannyLowerThreshold = paramList[4].Value.Parse<int>(),
                CannyUpperThreshold = paramList[5].Value.Parse<int>(),
                ContourType = EnumUtilities.ParseEnum<ContourType>(paramList[6].Value)
            };

            return ApplyAdvancedMorphoOperation(bitmap, operation, advMorpho);
        }

        /// <summary>
        /// Unpacks the settings object into the overload below. Arguments are matched by meaning,
        /// because the overload lists blob area before kernel size.
        /// </summary>
        public static Image<TColor, TDepth> ApplyAdvancedMorphoOperation<TColor, TDepth>(Image<TColor, TDepth> bitmap, AdvancedMorphoOperation operation, AdvancedMorphSettings advMorpho)
            where TColor : struct, IColor
            where TDepth : new()
        {
            return ApplyAdvancedMorphoOperation(bitmap, operation, advMorpho.ApplyCanny, advMorpho.BlobAreaLimit, advMorpho.KernelSize, advMorpho.CannyLowerThreshold, advMorpho.CannyUpperThreshold, advMorpho.ContourType);
        }

        /// <summary>
        /// Each operation has a Canny-based variant and a plain variant, and applyCanny picks
        /// between them. The defaults apply only to direct callers, since both wrappers above pass
        /// every value explicitly.
        /// </summary>
        public static Image<TColor, TDepth> ApplyAdvancedMorphoOperation<TColor, TDepth>(Image<TColor, TDepth> bitmap, AdvancedMorphoOperation operation, bool applyCanny, int blobAreaLimit = 100, int kernelSize = 3, int cannyLowerThreshold = 50, int cannyUpperThreshold = 100, ContourType contourType = ContourType.External)
            where TColor : struct, IColor
            where TDepth : new()
        {
            if (bitmap == null)
            {
                throw new ArgumentNullException(nameof(bitmap));
            }

            Image<TColor, TDepth> result;
            switch (operation)
            {
                case AdvancedMorphoOperation.RejectBlobsOnImageBorder:
                    // Only the Canny variant uses the kernel size and thresholds; the plain
                    // variant works on the image alone.
                    result = applyCanny ?
                        bitmap.RejectBlobsOnImageBorderCanny(kernelSize, cannyLowerThreshold, cannyUpperThreshold) :
                        bitmap.RejectBlobsOnImageBorder();
                    break;

                case AdvancedMorphoOperation.RemoveSmallObjects:
                    // Both variants use the area limit and contour type; the Canny variant also
                    // receives the edge settings.
                    result = applyCanny ?
                        bitmap.RemoveSmallObjectsCanny(blobAreaLimit, kernelSize, cannyLowerThreshold, cannyUpperThreshold, contourType) :
                        bitmap.RemoveSmallObjects(blobAreaLimit, contourType);
                    break;

                case AdvancedMorphoOperation.RemoveBigObjects:
                    result = applyCanny ?
                        bitmap.RemoveBigObjectsCanny(blobAreaLimit, kernelSize, cannyLowerThreshold, cannyUpperThreshold, contourType) :
                        bitmap.RemoveBigObjects(blobAreaLimit, contourType);
                    break;

                case AdvancedMorphoOperation.FillContours:
                    result = applyCanny ?
                        bitmap.FillContoursCanny(kernelSize, cannyLowerThreshold, cannyUpperThreshold) :
                        bitmap.FillContours();
                    break;

                case AdvancedMorphoOperation.ConvexHull:
                    // Convex hull has a single Canny-based implementation and is routed through
                    // the helper below.
                    result = ConvexHull(bitmap, applyCanny, kernelSize, cannyLowerThreshold, cannyUpperThreshold);
                    break;

                default:
                    throw new NotSupportedException($"Advanced Morphological Operation <{operation}> is not defined.");
            }

            return result;
        }

        /// <summary>
        /// Canny is always used here. When the flag is false, only a warning is logged and
        /// processing continues with the given thresholds. The call passes fixed red and cyan
        /// colors to the extension.
        /// </summary>
        static Image<TColor, TDepth> ConvexHull<TColor, TDepth>(Image<TColor, TDepth> bitmap, bool applyCannyParam, int kernelSize, int cannyLowerThreshold, int cannyUpperThreshold)
            where TColor : struct, IColor
            where TDepth : new()
        {
            if (!applyCannyParam)
            {
                Log.Warning("Convex hull does not support Canny = False. Canny will be applied.");
            }
            return bitmap.ConvexHull(Color.Red, Color.Cyan, kernelSize, cannyLowerThreshold, cannyUpperThreshold);
        }

        /// <summary>
        /// Parameter 0 names the EdgeDetectionOperation, followed by kernel size, iterations, and
        /// lower and upper Canny thresholds, all parsed as integers.
        /// </summary>
        static Image<TColor, TDepth> SelectEdgeDetectionOperation<TColor, TDepth>(Image<TColor, TDepth> bitmap, List<PreprocessParamValue> paramList)
            where TColor : struct, IColor
            where TDepth : new()
        {
            var operation = EnumUtilities.ParseEnum<EdgeDetectionOperation>(paramList[0].Value);

            var edgeDetectionParams = new EdgeDetectionParameters()
            {
                KernelSize = paramList[1].Value.Parse<int>(),
                Iterations = paramList[2].Value.Parse<int>(),
                CannyLowerThreshold = paramList[3].Value.Parse<int>(),
                CannyUpperThreshold = paramList[4].Value.Parse<int>()
            };

            return ApplyEdgeDetectionOperation(bitmap, operation, edgeDetectionParams);
        }

        /// <summary>
        /// Each operation uses a different subset of the settings. Line detection uses kernel size
        /// and iterations, Sobel and Laplacian use only kernel size, and Canny uses kernel size
        /// plus both thresholds.
        /// </summary>
        static Image<TColor, TDepth> ApplyEdgeDetectionOperation<TColor, TDepth>(Image<TColor, TDepth> bitmap, EdgeDetectionOperation operation, EdgeDetectionParameters edgeDetectionParams)
            where TColor : struct, IColor
            where TDepth : new()
        {
            if (bitmap == null)
            {
                throw new ArgumentNullException(nameof(bitmap));
            }

            var kernelSize = edgeDetectionParams.KernelSize;
            var iterations = edgeDetectionParams.Iterations;
            var cannyLowerThreshold = edgeDetectionParams.CannyLowerThreshold;
            var cannyUpperThreshold = edgeDetectionParams.CannyUpperThreshold;

            Image<TColor, TDepth> result;
            switch (operation)
            {
                case EdgeDetectionOperation.DetectHorizontalLines:
                    result = bitmap.DetectHorizontalLines(kernelSize, iterations);
                    break;

                case EdgeDetectionOperation.DetectVerticalLines:
                    result = bitmap.DetectVerticalLines(kernelSize, iterations);
                    break;

                case EdgeDetectionOperation.DetectEdgesSobel:
                    result = bitmap.DetectEdgesSobel(kernelSize);
                    break;

                case EdgeDetectionOperation.DetectEdgesLaplacian:
                    result = bitmap.DetectEdgesLaplacian(kernelSize);
                    break;

                case EdgeDetectionOperation.DetectEdgesCanny:
                    result = bitmap.DetectEdgesCanny(kernelSize, cannyLowerThreshold, cannyUpperThreshold);
                    break;

                default:
                    throw new InvalidOperationException($"{operation} was not recognized as a EdgeDetectionOperation parameter");
            }

            return result;
        }

        /// <summary>
        /// Parameter layout: 0 and 1 the horizontal and vertical flip flags, 2 the rotation angle,
        /// 3 the scale, and 4 to 6 the red, green and blue outlier fill values as integers.
        /// </summary>
        static Image<TColor, TDepth> SelectTransformImage<TColor, TDepth>(Image<TColor, TDepth> currentBitmap, List<PreprocessParamValue> paramList)
            where TColor : struct, IColor
            where TDepth : new()
        {
            var parameters = new TransformImageSettings()
            {
                FlipHorizontal = paramList[0].Value.Parse<bool>(),
                FlipVertical = paramList[1].Value.Parse<bool>(),
                RotationAngle = paramList[2].Value.Parse<double>(),
                Scale = paramList[3].Value.Parse<double>(),
                OutlierRedValue = paramList[4].Value.Parse<int>(),
                OutlierGreenValue = paramList[5].Value.Parse<int>(),
                OutlierBlueValue = paramList[6].Value.Parse<int>()
            };

            return ApplyTransformImage(currentBitmap, parameters);
        }

        /// <summary>
        /// Flips are applied before rotation, so the rotation works on the flipped image. Each
        /// transform replaces source with its result.
        /// </summary>
        static Image<TColor, TDepth> ApplyTransformImage<TColor, TDepth>(Image<TColor, TDepth> source, TransformImageSettings parameters)
            where TColor : struct, IColor
            where TDepth : new()
        {
            if (parameters.FlipHorizontal || parameters.FlipVertical)
            {
                // Setting both flags makes one combined flip call instead of two separate ones.
                if (parameters.FlipHorizontal && parameters.FlipVertical)
                {
                    source = source.ImageFlipHorizontalVertical(Inter.Linear);
                }
                else if (parameters.FlipVertical)
                {
                    source = source.ImageFlipVertical(Inter.Linear);
                }
                else if (parameters.FlipHorizontal)
                {
                    source = source.ImageFlipHorizontal(Inter.Linear);
                }
            }

            var rotationAngleAsDouble = parameters.RotationAngle.GetFormattedAngleTo360();
            // Fill values are clamped to the byte range before use; for example 300 becomes 255
            // and -5 becomes 0.
            var colorValueRed = Math.Clamp(parameters.OutlierRedValue, 0, 255);
            var colorValueGreen = Math.Clamp(parameters.OutlierGreenValue, 0, 255);
            var colorValueBlue = Math.Clamp(parameters.OutlierBlueValue, 0, 255);
            // The formatted angle only decides whether rotation runs. The unformatted
            // RotationAngle is what gets passed on, and when no rotation runs the scale parameter
            // has no effect.
            if (rotationAngleAsDouble != 0)
            {
                source = source.ImageRotation(parameters.RotationAngle, parameters.Scale, colorValueRed, colorValueGreen, colorValueBlue);
            }

            return source;
        }

        /// <summary>
        /// Parameter 0 is parsed into a PixelConnectivity value that selects the sharpening kernel
        /// passed to the extension.
        /// </summary>
        static Image<TColor, TDepth> ApplySharpenImage<TColor, TDepth>(Image<TColor, TDepth> currentBitmap, List<PreprocessParamValue> paramList)
            where TColor : struct, IColor
            where TDepth : new()
        {
            var connectivity = paramList[0].Value.Parse<PixelConnectivity>();

            return currentBitmap.ImageSharpen(connectivity);
        }

        /// <summary>
        /// The parameter list is not read; equalization has no settings.
        /// </summary>
        static Image<TColor, TDepth> ApplyHistogramEqualization<TColor, TDepth>(Image<TColor, TDepth> bitmapToProcess, List<PreprocessParamValue> paramList)
            where TColor : struct, IColor
            where TDepth : new()
        {
            return bitmapToProcess.GetHistogramEqualizedImage();
        }

        /// <summary>
        /// Reads a minimum and maximum byte for red, then green, then blue at indices 0 to 5, and
        /// at index 6 the flag controlling fill with values.
        /// </summary>
        static Image<TColor, TDepth> SetColorThreshold<TColor, TDepth>(Image<TColor, TDepth> bitmapToProcess, List<PreprocessParamValue> paramList)
            where TColor : struct, IColor
            where TDepth : new()
        {
            var minValueRed = paramList[0].Value.Parse<byte>();
            var maxValueRed = paramList[1].Value.Parse<byte>();

            var minValueGreen = paramList[2].Value.Parse<byte>();
            var maxValueGreen = paramList[3].Value.Parse<byte>();

            var minValueBlue = paramList[4].Value.Parse<byte>();
            var maxValueBlue = paramList[5].Value.Parse<byte>();

            var useValueToFill = paramList[6].Value.Parse<bool>();

            return bitmapToProcess.ColorThreshold(minValueRed, maxValueRed, minValueGreen, maxValueGreen, minValueBlue, maxValueBlue, useValueToFill);
        }

        /// <summary>
        /// Index 0 is the minimum gray level, index 1 the maximum, and index 2 the fill flag.
        /// </summary>
        static Image<TColor, TDepth> SetGrayThreshold<TColor, TDepth>(Image<TColor, TDepth> bitmapToProcess, List<PreprocessParamValue> paramList)
            where TColor : struct, IColor
            where TDepth : new()
        {
            var minValue = paramList[0].Value.Parse<byte>();
            var maxValue = paramList[1].Value.Parse<byte>();
            var useValueToFill = paramList[2].Value.Parse<bool>();

            return bitmapToProcess.GrayThreshold(minValue, maxValue, useValueToFill);
        }

        /// <summary>
        /// Parameters: kernel size, mean and standard deviation weights, then the
        /// LocalBinarizationMethods name at index 3.
        /// </summary>
        static Image<TColor, TDepth> LocalVarianceThreshold<TColor, TDepth>(Image<TColor, TDepth> bitmapToProcess, List<PreprocessParamValue> paramList)
            where TColor : struct, IColor
            where TDepth : new()
        {
            var kernelSize = paramList[0].Value.Parse<int>();
            var mean = paramList[1].Value.Parse<double>();
            var stdev = paramList[2].Value.Parse<double>();
            var method = EnumUtilities.ParseEnum<LocalBinarizationMethods>(paramList[3].Value);

            return bitmapToProcess.LocalVarianceThreshold(kernelSize, mean, stdev, method);
        }

        /// <summary>
        /// Parameter 0 names the ThinningTypes member passed to the thinning extension.
        /// </summary>
        static Image<TColor, TDepth> SetThinning<TColor, TDepth>(Image<TColor, TDepth> bitmapToProcess, List<PreprocessParamValue> paramList)
            where TColor : struct, IColor
            where TDepth : new()
        {
            var thinningType = EnumUtilities.ParseEnum<ThinningTypes>(paramList[0].Value);

            return bitmapToProcess.Thinning(thinningType);
        }

        /// <summary>
        /// Takes no parameters. The normalized result is converted back to the pipeline's color and
        /// depth.
        /// </summary>
        static Image<TColor, TDepth> NormalizeMinMax<TColor, TDepth>(Image<TColor, TDepth> sourceImage, List<PreprocessParamValue> paramList)
            where TColor : struct, IColor
            where TDepth : new()
        {
            return sourceImage.NormalizeToMinMax().Convert<TColor, TDepth>();
        }

        /// <summary>
        /// Index 0 is the lower and index 1 the upper threshold, both integers.
        /// </summary>
        static Image<TColor, TDepth> ApplyHysteresisThreshold<TColor, TDepth>(Image<TColor, TDepth> sourceImage, List<PreprocessParamValue> paramList)
            where TColor : struct, IColor
            where TDepth : new()
        {
            var minValue = paramList[0].Value.Parse<int>();
            var maxValue = paramList[1].Value.Parse<int>();


            return sourceImage.HysteresisThreshold(minValue, maxValue);
        }

        /// <summary>
        /// Index 0 is parsed into an AdaptiveThresholdType, index 1 is the block size and index 2
        /// the decimal parameter passed as param1.
        /// </summary>
        static Image<TColor, TDepth> ApplyAdaptiveThreshold<TColor, TDepth>(Image<TColor, TDepth> sourceImage, List<PreprocessParamValue> paramList)
            where TColor : struct, IColor
            where TDepth : new()
        {
            var thresholdType = paramList[0].Value.Parse<AdaptiveThresholdType>();
            var blockSize = paramList[1].Value.Parse<int>();
            var param1 = paramList[2].Value.Parse<double>();

            return sourceImage.AdaptiveThreshold(thresholdType, blockSize, param1);
        }

        /// <summary>
        /// Index 0 is the decimal clip limit and index 1 the integer tile grid size.
        /// </summary>
        static Image<TColor, TDepth> ApplyAdaptiveHistogramEqualization<TColor, TDepth>(Image<TColor, TDepth> sourceImage, List<PreprocessParamValue> paramList)
            where TColor : struct, IColor
            where TDepth : new()
        {
            var clipLimit = paramList[0].Value.Parse<double>();
            var tileGridSize = paramList[1].Value.Parse<int>();

            return sourceImage.GetAdaptiveHistogramEqualizedImage(clipLimit, tileGridSize);
        }

        /// <summary>
        /// All three parameters are parsed even when Canny is disabled, so the threshold texts must
        /// still be valid integers.
        /// </summary>
        static Image<TColor, TDepth> ApplySkewCorrection<TColor, TDepth>(Image<TColor, TDepth> sourceImage, List<PreprocessParamValue> paramList)
            where TColor : struct, IColor
            where TDepth : new()
        {
            var useCannyEdgeDetector = paramList[0].Value.Parse<bool>();
            var customCannyLowerThreshold = paramList[1].Value.Parse<int>();
            var customCannyHigherThreshold = paramList[2].Value.Parse<int>();

            // When Canny is off, the lower threshold is passed as null while the higher threshold
            // is still passed as parsed.
            int? cannyLowerThreshold = useCannyEdgeDetector ? customCannyLowerThreshold : null;

            // The detected skew angle is returned through the out parameter but not used; only the
            // corrected image continues down the chain.
            sourceImage = sourceImage.ApplySkewCorrection(out double skewAngle, cannyLowerThreshold, customCannyHigherThreshold);

            return sourceImage;
        }

        /// <summary>
        /// Index 0 is the kernel size and index 1 the decimal weight given to the sharpening
        /// extension.
        /// </summary>
        public static Image<TColor, TDepth> UnsharpMasking<TColor, TDepth>(Image<TColor, TDepth> sourceImage, List<PreprocessParamValue> paramList)
            where TColor : struct, IColor
            where TDepth : new()
        {
            var kernelSize = paramList[0].Value.Parse<int>();
            var weight = paramList[1].Value.Parse<double>();

            return sourceImage.UnsharpMasking(kernelSize, weight);
        }

        /// <summary>
        /// Index 0 is the block size and index 1 the sigma. The extension takes sigma first, so the
        /// two values are passed in the reverse of their stored order.
        /// </summary>
        static Image<TColor, TDepth> DctDenoise<TColor, TDepth>(Image<TColor, TDepth> sourceImage, List<PreprocessParamValue> paramList)
            where TColor : struct, IColor
            where TDepth : new()
        {
            var blockSize = paramList[0].Value.Parse<int>();
            var sigma = paramList[1].Value.Parse<double>();

            return sourceImage.DCTDenoise(sigma, blockSize);
        } 

        #endregion
    }
}
