/*
 * Adds image-processing operations to Emgu CV images through C# extension blocks, and does the
 * work with OpenCvSharp on each image's Mat. Most public methods hand a lambda to one of the
 * private helpers Map, MapGray, MapLuminance, MapValues or EditBlobs. The helper prepares a source
 * matrix (the image itself, a gray copy, the Y plane of YCrCb, or an Otsu or Canny binary), lets
 * the lambda fill a fresh result matrix, and passes that to Wrap. Wrap keeps a result that already
 * has the image's type and otherwise converts it back to TColor and TDepth, so most methods return
 * the caller's image type even when the work ran in gray or byte form. Per-value arithmetic,
 * comparisons and brightness, contrast and gamma become one 256-entry lookup table per channel,
 * applied with LUT. The drawing methods instead write straight into the image they are given, and
 * ConcatenateHorizontally works on GDI+ bitmaps.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.XImgproc;
using GALMEZA.Vision.Core.Models;
using OpenCvSharp;
using CvPoint = OpenCvSharp.Point;
using CvX = OpenCvSharp.XImgProc;
using PixelConnectivity = GALMEZA.Vision.Core.Models.PixelConnectivity;
using Point = System.Drawing.Point;
using Size = OpenCvSharp.Size;

namespace GALMEZA.Vision.Core.ImageProcessing
{
    // Image operations on OpenCvSharp. Each returns a new image and leaves its input as it is.
    // Values given as (red, green, blue) go to the channels in BGR order; a 1-channel image takes the blue one.
    public static partial class GALMEZAImaging
    {
        /// <summary>
        /// The public operations sit in an extension block, so each can be called on any
        /// Image&lt;TColor, TDepth&gt; as if it were an instance method; the constraints repeat
        /// those of Emgu's Image type.
        /// </summary>
        extension<TColor, TDepth>(Image<TColor, TDepth> image)
            where TColor : struct, IColor
            where TDepth : new()
        {
            #region Geometry

            /// <summary>Rotates about the centre keeping the size; a positive angle turns counter-clockwise. Outside is filled with (red, green, blue).</summary>
            public Image<TColor, TDepth> ImageRotation(double angle, double scale = 1, int red = 0, int green = 0, int blue = 0)
                => image.Map((s, d) =>
                {
                    // The centre ((cols - 1) / 2, (rows - 1) / 2) is the middle of the pixel grid
                    // in index coordinates: for 100 columns it is 49.5, halfway between indices 0
                    // and 99, so a 180-degree turn maps column 0 exactly onto column 99.
                    using var matrix = Cv2.GetRotationMatrix2D(new Point2f((s.Cols - 1) / 2f, (s.Rows - 1) / 2f), angle, scale);
                    // The output keeps the input size, so corners turned outside the frame are cut
                    // off; the fill Scalar is built blue first to match the BGR channel order.
                    Cv2.WarpAffine(s, d, matrix, s.Size(), InterpolationFlags.Linear, BorderTypes.Constant, new Scalar(blue, green, red));
                });

            // FlipMode.Y mirrors about the vertical axis, swapping the left and right columns.
            public Image<TColor, TDepth> ImageFlipHorizontal(Inter interpolation)
                => image.Map((s, d) => Cv2.Flip(s, d, FlipMode.Y));

            // FlipMode.X mirrors about the horizontal axis, swapping the top and bottom rows.
            public Image<TColor, TDepth> ImageFlipVertical(Inter interpolation)
                => image.Map((s, d) => Cv2.Flip(s, d, FlipMode.X));

            // FlipMode.XY flips both ways, which is the same as a 180-degree rotation.
            public Image<TColor, TDepth> ImageFlipHorizontalVertical(Inter interpolation)
                => image.Map((s, d) => Cv2.Flip(s, d, FlipMode.XY));

            /// <summary>Measures the skew of the foreground (the minority side of Otsu, or Canny edges between the two thresholds
            /// when a lower threshold is given) and rotates it straight.
            /// <paramref name="skewAngle"/> is the skew found, counter-clockwise positive.</summary>
            public Image<TColor, TDepth> ApplySkewCorrection(out double skewAngle, int? cannyLowerThreshold, int cannyHigherThreshold)
            {
                // All detection runs on an 8-bit gray copy; only the final rotation works on the
                // image in its own type.
                using var gray = GrayMat(image);
                using var foreground = new Mat();
                // When a lower threshold is given, edges stand for the foreground, so the angle
                // comes from outlines rather than from filled shapes.
                if (cannyLowerThreshold is int lower)
                {
                    Cv2.Canny(gray, foreground, lower, cannyHigherThreshold);
                }
                else
                {
                    // With the Otsu flag OpenCV picks the level itself and ignores the 0 passed
                    // here; the brighter side becomes white.
                    Cv2.Threshold(gray, foreground, 0, 255, ThresholdTypes.Binary | ThresholdTypes.Otsu);
                    // If more than half the pixels came out white, the bright side is the
                    // background, as with dark text on light paper, so the mask is inverted to
                    // leave the minority white.
                    if (Cv2.CountNonZero(foreground) > foreground.Total() / 2)
                        Cv2.BitwiseNot(foreground, foreground);
                }

                using var points = new Mat();
                // FindNonZero gives one row per white pixel, so points.Rows is the number of
                // foreground pixels.
                Cv2.FindNonZero(foreground, points);
                skewAngle = 0;
                // Fewer than three points give no usable rectangle, so the image comes back
                // unchanged as a copy and skewAngle stays 0.
                if (points.Rows < 3)
                {
                    return image.Clone();
                }
                // The box angle (its convention varies between OpenCV versions) brought to the side nearest to horizontal.
                var angle = Cv2.MinAreaRect(points).Angle % 90;
                // Angles above 45, or at or below -45, are moved by 90 so the result lies in (-45,
                // 45]. A box angle of 88 becomes -2 and gives skewAngle 2; an angle of -30 stays
                // -30 and gives skewAngle 30.
                skewAngle = -(angle > 45 ? angle - 90 : angle <= -45 ? angle + 90 : angle);
                // Rotating by the negative of the skew undoes it: a skew of 2 is corrected by
                // turning 2 degrees clockwise.
                return image.ImageRotation(-skewAngle);
            }

            #endregion

            #region Colour planes, brightness and histogram

            // The returned image is built on the gray copy that GrayMat makes.
            public Image<Gray, byte> GetGrayscaleImage()
                => new(GrayMat(image));

            public Image<Gray, byte> ExtractBackplane(BackplaneType plane)
            {
                // Any colour type is first brought to 8-bit BGR, so the numeric value of the
                // BackplaneType enum picks the channel by its BGR index.
                using var bgr = CvType.ConvertTo<Bgr, byte>(MatOf(image), typeof(TColor));
                var result = new Mat();
                Cv2.ExtractChannel(bgr, result, (int)plane);
                return new Image<Gray, byte>(result);
            }

            /// <summary>Brightness is added and contrast multiplies around the middle grey (127.5); then gamma: out = 255 (x / 255)^(1 / gamma).</summary>
            public Image<TColor, TDepth> SetImageBCG(int brightness, double contrast, double gamma)
                => image.Bcg(false, (brightness, contrast, gamma));

            /// <summary>The older formula: out = contrast * in + brightness, then gamma as in SetImageBCG.</summary>
            public Image<TColor, TDepth> SetImageBCGLegacy(int brightness, double contrast, double gamma)
                => image.Bcg(true, (brightness, contrast, gamma));

            /// <summary>As SetImageBCG, the first triple for the blue channel.</summary>
            public Image<TColor, TDepth> SetImageBCGPerChannel(int brightness, double contrast, double gamma,
                int brightnessRed, double contrastRed, double gammaRed, int brightnessGreen, double contrastGreen, double gammaGreen)
                => image.Bcg(false, (brightness, contrast, gamma), (brightnessGreen, contrastGreen, gammaGreen), (brightnessRed, contrastRed, gammaRed));

            /// <summary>As SetImageBCGLegacy, the first triple for the blue channel.</summary>
            public Image<TColor, TDepth> SetImageBCGPerChannelLegacy(int brightness, double contrast, double gamma,
                int brightnessRed, double contrastRed, double gammaRed, int brightnessGreen, double contrastGreen, double gammaGreen)
                => image.Bcg(true, (brightness, contrast, gamma), (brightnessGreen, contrastGreen, gammaGreen), (brightnessRed, contrastRed, gammaRed));

            // Stretches the values so that the smallest across all channels becomes 0 and the
            // largest 255, and always gives an 8-bit image whatever TDepth was.
            public Image<TColor, byte> NormalizeToMinMax()
            {
                var result = new Mat();
                Cv2.Normalize(MatOf(image), result, 0, 255, NormTypes.MinMax, MatType.CV_8U);
                return new Image<TColor, byte>(result);
            }

            /// <summary>Equalizes the luminance (Y of YCrCb) of a colour image, the values of a gray one.</summary>
            public Image<TColor, TDepth> GetHistogramEqualizedImage()
                => image.MapLuminance((s, d) => Cv2.EqualizeHist(s, d));

            /// <summary>CLAHE on the luminance, as GetHistogramEqualizedImage.</summary>
            public Image<TColor, TDepth> GetAdaptiveHistogramEqualizedImage(double clipLimit, int tileGridSize)
                => image.MapLuminance((s, d) =>
                {
                    // tileGridSize sets both dimensions, so 8 gives an 8 by 8 grid of tiles, each
                    // equalized with its own clipped histogram.
                    using var clahe = Cv2.CreateCLAHE(clipLimit, new Size(tileGridSize, tileGridSize));
                    clahe.Apply(s, d);
                });

            #endregion

            #region Thresholds

            /// <summary>Thresholds the gray image at <paramref name="threshold"/>, or at Otsu's threshold (written back) unless <paramref name="preserveThreshold"/>.
            /// <paramref name="truncate"/> caps the values above the threshold instead of making them white.</summary>
            public Image<Gray, byte> Binarize(ref int threshold, bool preserveThreshold, bool truncate)
            {
                // Thresholding works on an 8-bit gray copy, so the result is Image<Gray, byte>
                // whatever the input type.
                using var gray = GrayMat(image);
                var result = new Mat();
                // Binary is the zero flag, so OR-ing it in changes nothing. With preserveThreshold
                // the type is plain Binary or Trunc at the given level; otherwise Otsu is added
                // and the level passed in is ignored.
                var type = (truncate ? ThresholdTypes.Trunc : ThresholdTypes.Binary) | (preserveThreshold ? ThresholdTypes.Binary : ThresholdTypes.Otsu);
                // Cv2.Threshold returns the level it used, so in Otsu mode threshold receives
                // Otsu's value, and in the other mode it keeps the value given.
                threshold = (int)Cv2.Threshold(gray, result, threshold, 255, type);
                return new Image<Gray, byte>(result);
            }

            /// <summary>Pixels whose channels are all within the limits: kept as they are when <paramref name="useValueToFill"/> (the rest black), else the white/black mask.</summary>
            public Image<TColor, TDepth> ColorThreshold(byte minRed, byte maxRed, byte minGreen, byte maxGreen, byte minBlue, byte maxBlue, bool useValueToFill)
            {
                using var mask = new Mat();
                // InRange gives a one-channel mask: 255 where every channel lies within its [min,
                // max], both ends included, and 0 elsewhere.
                Cv2.InRange(MatOf(image), new Scalar(minBlue, minGreen, minRed), new Scalar(maxBlue, maxGreen, maxRed), mask);
                // Masked returns either the mask itself in the image's type or the original pixels
                // copied through the mask.
                return image.Masked(mask, useValueToFill);
            }

            /// <summary>As ColorThreshold, on the gray value of each pixel.</summary>
            public Image<TColor, TDepth> GrayThreshold(byte minValue, byte maxValue, bool useValueToFill)
            {
                // The gray copy doubles as the mask, because InRange overwrites it in place.
                using var mask = GrayMat(image);
                Cv2.InRange(mask, new Scalar(minValue), new Scalar(maxValue), mask);
                return image.Masked(mask, useValueToFill);
            }

            /// <summary>White where the gray value is at least <paramref name="maxValue"/>, or at least <paramref name="minValue"/> and 8-connected to such a pixel.</summary>
            public Image<TColor, TDepth> HysteresisThreshold(int minValue, int maxValue)
                => image.MapGray((s, d) =>
                {
                    // weak is 255 where the value is at least minValue; these are the candidate
                    // pixels that may be kept.
                    using var weak = s.GreaterThanOrEqual(minValue).ToMat();
                    using var labels = new Mat();
                    // ConnectedComponents returns the label count including background label 0, so
                    // keep has one flag per label.
                    var keep = new bool[Cv2.ConnectedComponents(weak, labels, OpenCvSharp.PixelConnectivity.Connectivity8)];
                    labels.GetArray(out int[] label);
                    s.GetArray(out byte[] value);
                    // A label is kept as soon as any of its pixels reaches maxValue. With minValue
                    // 100 and maxValue 200, a patch of 120, 150 and 210 survives whole, while a
                    // patch of only 120 and 150 is dropped.
                    for (var i = 0; i < label.Length; i++) keep[label[i]] |= value[i] >= maxValue;
                    // Label 0 covers the pixels below minValue, and they stay black in the output.
                    keep[0] = false;
                    // d is created as 8-bit single-channel before the flat label-to-byte array, in
                    // row-major order, is written into it.
                    d.Create(s.Size(), MatType.CV_8UC1);
                    d.SetArray(label.Select(l => keep[l] ? (byte)255 : (byte)0).ToArray());
                });

            // Odd rounds the block size up to an odd value (4 becomes 5), and the enum cast passes
            // AdaptiveThresholdType to OpenCvSharp by its numeric value.
            public Image<TColor, TDepth> AdaptiveThreshold(AdaptiveThresholdType type, int blockSize, double param1)
                => image.MapGray((s, d) => Cv2.AdaptiveThreshold(s, d, 255, (AdaptiveThresholdTypes)type, ThresholdTypes.Binary, Odd(blockSize), param1));

            /// <summary>Local (Niblack family) threshold over a <paramref name="kernelSize"/> window: <paramref name="k"/> weighs the local
            /// standard deviation, <paramref name="r"/> is its dynamic range (Sauvola, Wolf).</summary>
            public Image<TColor, TDepth> LocalVarianceThreshold(int kernelSize, double k, double r, LocalBinarizationMethods method)
                => image.MapGray((s, d) => CvX.CvXImgProc.NiblackThreshold(s, d, 255, ThresholdTypes.Binary, Odd(kernelSize), k, (CvX.LocalBinarizationMethods)method, r));

            /// <summary>Skeleton of the Otsu-binarised image.</summary>
            public Image<TColor, TDepth> Thinning(ThinningTypes type)
                => image.MapGray((s, d) =>
                {
                    // Thinning needs a binary input, so the gray copy that MapGray owns is
                    // binarized in place with Otsu first.
                    Cv2.Threshold(s, s, 0, 255, ThresholdTypes.Binary | ThresholdTypes.Otsu);
                    CvX.CvXImgProc.Thinning(s, d, (CvX.ThinningTypes)type);
                });

            #endregion

            #region Denoise and sharpen

            // Sigma 0 lets OpenCV derive the Gaussian width from the kernel size; both sides of
            // the kernel are made odd.
            public Image<TColor, TDepth> DenoiseGaussianFilterImage(int kernelSize)
                => image.Map((s, d) => Cv2.GaussianBlur(s, d, new Size(Odd(kernelSize), Odd(kernelSize)), 0));

            // The box filter takes any size, so it is not made odd; each output pixel is the plain
            // mean of its kernelSize by kernelSize window.
            public Image<TColor, TDepth> DenoiseNormalizedBoxFilterImage(int kernelSize)
                => image.Map((s, d) => Cv2.Blur(s, d, new Size(kernelSize, kernelSize)));

            // The median filter needs an odd aperture: 2 becomes 3.
            public Image<TColor, TDepth> DenoiseMedianFilterImage(int kernelSize)
                => image.Map((s, d) => Cv2.MedianBlur(s, d, Odd(kernelSize)));

            // Here d is the pixel neighbourhood diameter, so the lambda calls its matrices s and r
            // to avoid the name clash.
            public Image<TColor, TDepth> ImageDenoiseBilateralFilter(int d, double sigmaColor, double sigmaSpace)
                => image.Map((s, r) => Cv2.BilateralFilter(s, r, d, sigmaColor, sigmaSpace));

            public Image<Gray, byte> NonLocalMeanDenoisingGrayscale(double h, int templateWindowSize, int searchWindowSize)
            {
                using var gray = GrayMat(image);
                var result = new Mat();
                // h sets the filter strength: a larger h removes more noise and also more detail.
                // It is cast to float for the OpenCvSharp overload.
                Cv2.FastNlMeansDenoising(gray, result, (float)h, templateWindowSize, searchWindowSize);
                return new Image<Gray, byte>(result);
            }

            // The same h serves both the luminance and the colour components.
            public Image<TColor, TDepth> NonLocalMeanDenoisingColored(double h, int templateWindowSize, int searchWindowSize)
                => image.Map((s, d) => Cv2.FastNlMeansDenoisingColored(s, d, (float)h, (float)h, templateWindowSize, searchWindowSize));

            public Image<TColor, TDepth> DCTDenoise(double sigma, int blockSize)
                => image.Map((s, d) =>
                {
                    // The native dctDenoising leaves the last row and column empty (0, NaN in float): denoise a copy one pixel larger.
                    using var padded = s.CopyMakeBorder(0, 1, 0, 1, BorderTypes.Reflect101);
                    using var denoised = new Mat();
                    OpenCvSharp.XPhoto.CvXPhoto.DctDenoising(padded, denoised, sigma, blockSize);
                    // Cropping back to the input's rows and columns drops the added row and
                    // column, which is where the empty values land.
                    denoised[new Rect(0, 0, s.Cols, s.Rows)].CopyTo(d);
                });

            /// <summary>Laplacian sharpening: each pixel minus its 4 or 8 neighbours, plus that many times itself.</summary>
            public Image<TColor, TDepth> ImageSharpen(PixelConnectivity connectivity)
                => image.Map((s, d) =>
                {
                    // Each kernel sums to 1, so a flat area is unchanged (9 * 100 - 8 * 100 =
                    // 100), while the difference across an edge grows.
                    var weights = connectivity == PixelConnectivity.Connectivity8 ? new float[] { -1, -1, -1, -1, 9, -1, -1, -1, -1 } : new float[] { 0, -1, 0, -1, 5, -1, 0, -1, 0 };
                    // Builds the 3x3 float kernel from the row-major weights.
                    using var kernel = Mat.FromPixelData(3, 3, MatType.CV_32FC1, weights);
                    // Depth -1 keeps the source depth, so 8-bit results are saturated to [0, 255].
                    Cv2.Filter2D(s, d, -1, kernel);
                });

            /// <summary>src + weight * (src - gaussian blur of src).</summary>
            public Image<TColor, TDepth> UnsharpMasking(int kernelSize, double weight)
                => image.Map((s, d) =>
                {
                    using var blurred = new Mat();
                    Cv2.GaussianBlur(s, blurred, new Size(Odd(kernelSize), Odd(kernelSize)), 0);
                    // AddWeighted computes (1 + weight) * s - weight * blurred, which equals s +
                    // weight * (s - blurred): with weight 0.5, s 100 and blurred 80 the result is
                    // 150 - 40 = 110.
                    Cv2.AddWeighted(s, 1 + weight, blurred, -weight, 0, d);
                });

            #endregion

            #region Morphology and edges

            // Every morphology call goes through Morph with a rectangular kernelSize by kernelSize
            // kernel; iterations repeats the operation that many times.
            public Image<TColor, TDepth> ImageDilatation(int kernelSize, int iterations)
                => image.Morph(MorphTypes.Dilate, kernelSize, kernelSize, iterations);

            public Image<TColor, TDepth> ImageErosion(int kernelSize, int iterations)
                => image.Morph(MorphTypes.Erode, kernelSize, kernelSize, iterations);

            /// <summary>Opening: removes white specks smaller than the kernel.</summary>
            public Image<TColor, TDepth> RemoveWhiteNoise(int kernelSize, int iterations)
                => image.Morph(MorphTypes.Open, kernelSize, kernelSize, iterations);

            /// <summary>Closing: removes black specks smaller than the kernel.</summary>
            public Image<TColor, TDepth> RemoveBlackNoise(int kernelSize, int iterations)
                => image.Morph(MorphTypes.Close, kernelSize, kernelSize, iterations);

            // The gradient is dilation minus erosion, so it is bright along the edges of shapes.
            public Image<TColor, TDepth> MorphologicalGradient(int kernelSize, int iterations)
                => image.Morph(MorphTypes.Gradient, kernelSize, kernelSize, iterations);

            // The top-hat is the image minus its opening, which leaves bright details smaller than
            // the kernel.
            public Image<TColor, TDepth> MorphologicalTopHat(int kernelSize, int iterations)
                => image.Morph(MorphTypes.TopHat, kernelSize, kernelSize, iterations);

            // The black-hat is the closing minus the image, which leaves dark details smaller than
            // the kernel.
            public Image<TColor, TDepth> MorphologicalBlackHat(int kernelSize, int iterations)
                => image.Morph(MorphTypes.BlackHat, kernelSize, kernelSize, iterations);

            /// <summary>Hit-or-miss on the Otsu-binarised image with a 3x3 kernel that finds isolated white pixels.</summary>
            public Image<Gray, byte> MorphologicalHitOrMiss(int iterations)
            {
                // GrayMat gives a fresh copy, so binarizing it in place leaves the image
                // untouched.
                using var binary = GrayMat(image);
                Cv2.Threshold(binary, binary, 0, 255, ThresholdTypes.Binary | ThresholdTypes.Otsu);
                // In a hit-or-miss kernel, 1 marks pixels that must be white and -1 those that
                // must be black, so only a white centre with all eight neighbours black matches.
                using var kernel = Mat.FromPixelData(3, 3, MatType.CV_32SC1, new[] { -1, -1, -1, -1, 1, -1, -1, -1, -1 });
                var result = new Mat();
                // The result is white only where the kernel matched.
                Cv2.MorphologyEx(binary, result, MorphTypes.HitMiss, kernel, iterations: iterations);
                return new Image<Gray, byte>(result);
            }

            /// <summary>Opening with a horizontal line kernel: keeps the bright horizontal lines at least <paramref name="kernelSize"/> long.</summary>
            public Image<TColor, TDepth> DetectHorizontalLines(int kernelSize, int iterations)
                => image.Morph(MorphTypes.Open, kernelSize, 1, iterations);

            /// <summary>Opening with a vertical line kernel: keeps the bright vertical lines at least <paramref name="kernelSize"/> long.</summary>
            public Image<TColor, TDepth> DetectVerticalLines(int kernelSize, int iterations)
                => image.Morph(MorphTypes.Open, 1, kernelSize, iterations);

            /// <summary>Gradient magnitude of the gray image.</summary>
            public Image<TColor, TDepth> DetectEdgesSobel(int kernelSize)
                => image.MapGray((s, d) =>
                {
                    using var dx = new Mat();
                    using var dy = new Mat();
                    // The derivatives are taken in 32-bit float so negative slopes survive until
                    // the magnitude is computed.
                    Cv2.Sobel(s, dx, MatType.CV_32F, 1, 0, Odd(kernelSize));
                    Cv2.Sobel(s, dy, MatType.CV_32F, 0, 1, Odd(kernelSize));
                    // The magnitude sqrt(dx^2 + dy^2) overwrites dx, which saves a further matrix.
                    Cv2.Magnitude(dx, dy, dx);
                    // Converting to 8-bit saturates, so magnitudes above 255 become 255.
                    dx.ConvertTo(d, MatType.CV_8U);
                });

            /// <summary>Absolute Laplacian of the gray image.</summary>
            public Image<TColor, TDepth> DetectEdgesLaplacian(int kernelSize)
                => image.MapGray((s, d) =>
                {
                    using var laplacian = new Mat();
                    // The 16-bit signed depth keeps negative responses; ConvertScaleAbs then takes
                    // their absolute values and saturates them into 8-bit.
                    Cv2.Laplacian(s, laplacian, MatType.CV_16S, Odd(kernelSize));
                    Cv2.ConvertScaleAbs(laplacian, d);
                });

            /// <summary>Canny edges (white on black) of the gray image, with aperture <paramref name="kernelSize"/>.</summary>
            public Image<TColor, TDepth> DetectEdgesCanny(int kernelSize, int cannyLowerThreshold, int cannyUpperThreshold)
                => image.MapGray((s, d) => Cv2.Canny(s, d, cannyLowerThreshold, cannyUpperThreshold, Odd(kernelSize)));

            #endregion

            #region Blobs
            // The blob operations work on a binary image: the Otsu-binarised gray image or, in the Canny variants, its Canny edges
            // dilated with a kernelSize square. They return that binary image with the blobs changed.

            public Image<TColor, TDepth> RejectBlobsOnImageBorder()
                => image.EditBlobs(null, 0, 0, ContourType.External, TouchesBorder, 0);

            // Passing a kernelSize makes BinaryBlobs use dilated Canny edges; the plain variants
            // pass null and get Otsu.
            public Image<TColor, TDepth> RejectBlobsOnImageBorderCanny(int kernelSize, int cannyLowerThreshold, int cannyUpperThreshold)
                => image.EditBlobs(kernelSize, cannyLowerThreshold, cannyUpperThreshold, ContourType.External, TouchesBorder, 0);

            // Any ContourType other than External uses List mode, which also returns hole borders,
            // and those are tested against the area limit as well.
            public Image<TColor, TDepth> RemoveSmallObjects(int blobAreaLimit, ContourType contourType)
                => image.EditBlobs(null, 0, 0, contourType, (c, _) => Cv2.ContourArea(c) < blobAreaLimit, 0);

            public Image<TColor, TDepth> RemoveSmallObjectsCanny(int blobAreaLimit, int kernelSize, int cannyLowerThreshold, int cannyUpperThreshold, ContourType contourType)
                => image.EditBlobs(kernelSize, cannyLowerThreshold, cannyUpperThreshold, contourType, (c, _) => Cv2.ContourArea(c) < blobAreaLimit, 0);

            public Image<TColor, TDepth> RemoveBigObjects(int blobAreaLimit, ContourType contourType)
                => image.EditBlobs(null, 0, 0, contourType, (c, _) => Cv2.ContourArea(c) > blobAreaLimit, 0);

            public Image<TColor, TDepth> RemoveBigObjectsCanny(int blobAreaLimit, int kernelSize, int cannyLowerThreshold, int cannyUpperThreshold, ContourType contourType)
                => image.EditBlobs(kernelSize, cannyLowerThreshold, cannyUpperThreshold, contourType, (c, _) => Cv2.ContourArea(c) > blobAreaLimit, 0);

            // Filling every outer contour with 255 turns each blob solid and whites out the holes
            // inside it.
            public Image<TColor, TDepth> FillContours()
                => image.EditBlobs(null, 0, 0, ContourType.External, (_, _) => true, 255);

            public Image<TColor, TDepth> FillContoursCanny(int kernelSize, int cannyLowerThreshold, int cannyUpperThreshold)
                => image.EditBlobs(kernelSize, cannyLowerThreshold, cannyUpperThreshold, ContourType.External, (_, _) => true, 255);

            /// <summary>Draws on the image the outer contours of the Canny blobs and their convex hulls (thickness 2).</summary>
            public Image<TColor, TDepth> ConvexHull(Color hullColor, Color contourColor, int kernelSize, int cannyLowerThreshold, int cannyUpperThreshold)
            {
                // The binary image serves only to find contours and is disposed afterwards; the
                // drawing goes onto a copy of the original image.
                using var binary = BinaryBlobs(image, kernelSize, cannyLowerThreshold, cannyUpperThreshold);
                Cv2.FindContours(binary, out var contours, out _, RetrievalModes.External, ContourApproximationModes.ApproxSimple);
                var result = image.Clone();
                Cv2.DrawContours(result.Mat, contours, -1, ToScalar(contourColor, result.Mat), 2);
                // The hulls are drawn after the contours, so where the two overlap the hull colour
                // is the one that shows.
                Cv2.DrawContours(result.Mat, contours.Select(c => Cv2.ConvexHull(c)), -1, ToScalar(hullColor, result.Mat), 2);
                return result;
            }

            #endregion

            #region Pixel values: math, comparison, bitwise

            // Pixel values are clamped to [0, 255].
            public Image<TColor, TDepth> ImageAddValue(byte red, byte green, byte blue)
                => image.MapValues(red, green, blue, (v, k) => v + k);

            // Differences below 0 are clamped: 30 - 50 gives 0.
            public Image<TColor, TDepth> ImageSubtractValue(byte red, byte green, byte blue)
                => image.MapValues(red, green, blue, (v, k) => v - k);

            // The mean is rounded to even by Math.Round: (100 + 51) / 2 = 75.5 gives 76.
            public Image<TColor, TDepth> ImageAverageValue(byte red, byte green, byte blue)
                => image.MapValues(red, green, blue, (v, k) => (v + k) / 2);

            // Products saturate: 200 * 2 = 400 gives 255, and a factor of 0 makes that channel
            // black.
            public Image<TColor, TDepth> ImageMultiplyValue(byte red, byte green, byte blue)
                => image.MapValues(red, green, blue, (v, k) => v * k);

            /// <summary>A channel divided by 0 is left as it is.</summary>
            public Image<TColor, TDepth> ImageDivideValue(byte red, byte green, byte blue)
                => image.MapValues(red, green, blue, (v, k) => k == 0 ? v : v / k);

            /// <summary>Remainder; a channel taken modulo 0 is left as it is.</summary>
            public Image<TColor, TDepth> ImageModuloValue(byte red, byte green, byte blue)
                => image.MapValues(red, green, blue, (v, k) => k == 0 ? v : v % k);

            // Raises each channel to at least the given value.
            public Image<TColor, TDepth> ImageMaxValue(byte red, byte green, byte blue)
                => image.MapValues(red, green, blue, Math.Max);

            // Caps each channel at the given value.
            public Image<TColor, TDepth> ImageMinValue(byte red, byte green, byte blue)
                => image.MapValues(red, green, blue, Math.Min);

            // Log, Exp, Sqrt and powers work on values scaled to [0, 1] and scale the result back to [0, 255].
            public Image<TColor, TDepth> ImagePowerX(double red, double green, double blue)
                => image.MapValues(red, green, blue, (v, k) => 255 * Math.Pow(v / 255, k));

            // Raises to the power 1/k: with k 2 and v 64, 255 * sqrt(64 / 255) is about 127.7,
            // which rounds to 128.
            public Image<TColor, TDepth> ImagePower1X(double red, double green, double blue)
                => image.MapValues(red, green, blue, (v, k) => 255 * Math.Pow(v / 255, 1 / k));

            /// <summary>log2(1 + x), which maps [0, 1] onto itself.</summary>
            public Image<TColor, TDepth> ImageLogarithm()
                => image.MapValues(0, 0, 0, (v, _) => 255 * Math.Log2(1 + v / 255));

            /// <summary>(e^x - 1) / (e - 1), which maps [0, 1] onto itself.</summary>
            public Image<TColor, TDepth> ImageExponential()
                => image.MapValues(0, 0, 0, (v, _) => 255 * (Math.Exp(v / 255) - 1) / (Math.E - 1));

            // The k passed is ignored; v 64 gives 128, the same as ImagePower1X with 2.
            public Image<TColor, TDepth> ImageSquareRoot()
                => image.MapValues(0, 0, 0, (v, _) => 255 * Math.Sqrt(v / 255));

            // Comparisons give 255 where true and 0 where false, per channel.
            public Image<TColor, TDepth> ImageComparisonValueLess(byte red, byte green, byte blue)
                => image.MapValues(red, green, blue, (v, k) => v < k ? 255 : 0);

            public Image<TColor, TDepth> ImageComparisonValueLessOrEqual(byte red, byte green, byte blue)
                => image.MapValues(red, green, blue, (v, k) => v <= k ? 255 : 0);

            // Equality is exact on the byte value: a channel at 128 compared with 128 gives 255,
            // and at 127 it gives 0.
            public Image<TColor, TDepth> ImageComparisonValueEqual(byte red, byte green, byte blue)
                => image.MapValues(red, green, blue, (v, k) => v == k ? 255 : 0);

            public Image<TColor, TDepth> ImageComparisonValueGreaterOrEqual(byte red, byte green, byte blue)
                => image.MapValues(red, green, blue, (v, k) => v >= k ? 255 : 0);

            public Image<TColor, TDepth> ImageComparisonValueGreater(byte red, byte green, byte blue)
                => image.MapValues(red, green, blue, (v, k) => v > k ? 255 : 0);

            // Bitwise operations with a pixel value work with an image of that colour; NAND, NOR, XNOR are NOT of AND, OR, XOR.
            public Image<TColor, TDepth> ImageBitwiseNOT()
                => image.Map((s, d) => Cv2.BitwiseNot(s, d));

            // The pixel-value forms build a constant image of that value and then take the same
            // path as the image forms.
            public Image<TColor, TDepth> ImageBitwiseAND(byte red, byte green, byte blue)
                => image.Bitwise(red, green, blue, And, false);

            // other is combined pixel by pixel, so it must match the image in size and type.
            public Image<TColor, TDepth> ImageBitwiseAND(Image<TColor, TDepth> other)
                => image.Bitwise(other, And, false);

            // Example: 0xF0 AND 0x3C is 0x30, and the NOT of that gives 0xCF.
            public Image<TColor, TDepth> ImageBitwiseNAND(byte red, byte green, byte blue)
                => image.Bitwise(red, green, blue, And, true);

            public Image<TColor, TDepth> ImageBitwiseNAND(Image<TColor, TDepth> other)
                => image.Bitwise(other, And, true);

            public Image<TColor, TDepth> ImageBitwiseOR(byte red, byte green, byte blue)
                => image.Bitwise(red, green, blue, Or, false);

            public Image<TColor, TDepth> ImageBitwiseOR(Image<TColor, TDepth> other)
                => image.Bitwise(other, Or, false);

            public Image<TColor, TDepth> ImageBitwiseNOR(byte red, byte green, byte blue)
                => image.Bitwise(red, green, blue, Or, true);

            public Image<TColor, TDepth> ImageBitwiseNOR(Image<TColor, TDepth> other)
                => image.Bitwise(other, Or, true);

            // XOR with the same value twice restores the original pixels.
            public Image<TColor, TDepth> ImageBitwiseXOR(byte red, byte green, byte blue)
                => image.Bitwise(red, green, blue, Xor, false);

            public Image<TColor, TDepth> ImageBitwiseXOR(Image<TColor, TDepth> other)
                => image.Bitwise(other, Xor, false);

            public Image<TColor, TDepth> ImageBitwiseXNOR(byte red, byte green, byte blue)
                => image.Bitwise(red, green, blue, Xor, true);

            public Image<TColor, TDepth> ImageBitwiseXNOR(Image<TColor, TDepth> other)
                => image.Bitwise(other, Xor, true);

            /// <summary>image AND NOT the pixel value.</summary>
            public Image<TColor, TDepth> ImageBitwiseLogicalDifference(byte red, byte green, byte blue)
                => image.Bitwise(red, green, blue, AndNot, false);

            /// <summary>image AND NOT other.</summary>
            public Image<TColor, TDepth> ImageBitwiseLogicalDifference(Image<TColor, TDepth> other)
                => image.Bitwise(other, AndNot, false);

            #endregion
        }


        #region Drawing and bitmaps

        /// <summary>
        /// Draws straight into the image's own matrix, so the caller's image changes; ToScalar
        /// matches the colour to the channel count.
        /// </summary>
        public static void DrawLine<TColor, TDepth>(ref Image<TColor, TDepth> image, Point p1, Point p2, Color color, int thickness)
            where TColor : struct, IColor
            where TDepth : new()
            => Cv2.Line(MatOf(image), ToCv(p1), ToCv(p2), ToScalar(color, image.Mat), thickness);

        /// <summary>Draws the outline (thickness 2) of a circle.</summary>
        public static void DrawCircle<TColor, TDepth>(ref Image<TColor, TDepth> image, Point center, int radius, Color color)
            where TColor : struct, IColor
            where TDepth : new()
            => Cv2.Circle(MatOf(image), ToCv(center), radius, ToScalar(color, image.Mat), 2);

        /// <summary>Draws the closed polygon through the vertices.</summary>
        public static void DrawRotatedRectangle<TColor, TDepth>(ref Image<TColor, TDepth> image, IList<Point> vertices, Color color, int thickness)
            where TColor : struct, IColor
            where TDepth : new()
            => Cv2.Polylines(MatOf(image), new[] { vertices.Select(ToCv) }, true, ToScalar(color, image.Mat), thickness);

        /// <summary>The bitmaps side by side, top-aligned, on black.</summary>
        public static Bitmap ConcatenateHorizontally(List<Bitmap> bitmaps)
        {
            // A null list throws here; an empty list throws in Max, which has no element to
            // return.
            ArgumentNullException.ThrowIfNull(bitmaps);
            // The width is the sum of all widths and the height is that of the tallest bitmap.
            var result = new Bitmap(bitmaps.Sum(b => b.Width), bitmaps.Max(b => b.Height), PixelFormat.Format24bppRgb);
            using var graphics = Graphics.FromImage(result);
            // The black fill shows below the bitmaps that are shorter than the tallest.
            graphics.Clear(Color.Black);
            var x = 0;
            foreach (var bitmap in bitmaps)
            {
                graphics.DrawImage(bitmap, x, 0, bitmap.Width, bitmap.Height);
                // With widths 100 and 50 the bitmaps land at x 0 and x 100 in a result 150 wide.
                x += bitmap.Width;
            }
            return result;
        }

        #endregion

        #region Plumbing

        /// <summary>
        /// Gives every operation the same guard: a null image raises ArgumentNullException naming
        /// image.
        /// </summary>
        private static Mat MatOf<TColor, TDepth>(Image<TColor, TDepth> image)
            where TColor : struct, IColor
            where TDepth : new()
            => (image ?? throw new ArgumentNullException(nameof(image))).Mat;

        /// <summary>
        /// Converts from TColor to 8-bit gray through CvType; callers dispose the matrix returned.
        /// </summary>
        private static Mat GrayMat<TColor, TDepth>(Image<TColor, TDepth> image)
            where TColor : struct, IColor
            where TDepth : new()
            => CvType.ConvertTo<Gray, byte>(MatOf(image), typeof(TColor));

        /// <summary>Takes ownership of a result matrix: 1 channel is gray, more are <typeparamref name="TColor"/> unless <paramref name="colour"/> says.</summary>
        private static Image<TColor, TDepth> Wrap<TColor, TDepth>(Mat mat, Type colour = null)
            where TColor : struct, IColor
            where TDepth : new()
        {
            // A result that already has the image's type, with no other colour meaning requested,
            // is wrapped as it is, without a copy.
            if (mat.Type() == CvType.Of<TColor, TDepth>() && (colour == null || colour == typeof(TColor)))
            {
                return new Image<TColor, TDepth>(mat);
            }
            // Otherwise the intermediate matrix is disposed once converted, so a matrix handed to
            // Wrap always ends up owned or freed here.
            using (mat)
            {
                // A one-channel result is read as gray unless colour says otherwise, so a MapGray
                // result on a Bgr image is converted from Gray to Bgr.
                return new Image<TColor, TDepth>(CvType.ConvertTo<TColor, TDepth>(mat, colour ?? (mat.Channels() == 1 ? typeof(Gray) : typeof(TColor))));
            }
        }

        private static void And(Mat a, Mat b, Mat result) => Cv2.BitwiseAnd(a, b, result);
        private static void Or(Mat a, Mat b, Mat result) => Cv2.BitwiseOr(a, b, result);
        private static void Xor(Mat a, Mat b, Mat result) => Cv2.BitwiseXor(a, b, result);

        /// <summary>
        /// Keeps the bits of a that are clear in b: 0b1100 with 0b1010 gives 0b0100.
        /// </summary>
        private static void AndNot(Mat a, Mat b, Mat result)
        {
            using var notB = new Mat();
            Cv2.BitwiseNot(b, notB);
            Cv2.BitwiseAnd(a, notB, result);
        }

        /// <summary>The binary image of the blob operations (see the Blobs region); no kernel size means Otsu.</summary>
        private static Mat BinaryBlobs<TColor, TDepth>(Image<TColor, TDepth> image, int? kernelSize, int cannyLowerThreshold, int cannyUpperThreshold)
            where TColor : struct, IColor
            where TDepth : new()
        {
            // A fresh gray copy is changed in place and returned, and the caller owns it.
            var binary = GrayMat(image);
            if (kernelSize is int size)
            {
                Cv2.Canny(binary, binary, cannyLowerThreshold, cannyUpperThreshold);
                using var kernel = Cv2.GetStructuringElement(MorphShapes.Rect, new Size(size, size));
                // Dilating the edges with a size by size square closes small gaps, so outlines
                // join into connected blobs.
                Cv2.Dilate(binary, binary, kernel);
            }
            else
            {
                // Otsu makes the bright side white, and here no inversion follows, unlike in skew
                // correction.
                Cv2.Threshold(binary, binary, 0, 255, ThresholdTypes.Binary | ThresholdTypes.Otsu);
            }
            return binary;
        }

        /// <summary>
        /// A contour touches the border when any of its points lies in the first or last row or
        /// column.
        /// </summary>
        private static bool TouchesBorder(CvPoint[] contour, Mat image)
            => contour.Any(p => p.X == 0 || p.Y == 0 || p.X == image.Cols - 1 || p.Y == image.Rows - 1);

        /// <summary>
        /// Setting the lowest bit moves an even size up by one (4 becomes 5, 0 becomes 1) and
        /// leaves an odd size unchanged.
        /// </summary>
        private static int Odd(int size) => size | 1;

        private static CvPoint ToCv(Point point) => new(point.X, point.Y);

        /// <summary>The colour as BGR, or as its luminance for a 1-channel target.</summary>
        private static Scalar ToScalar(Color color, Mat target)
            => target.Channels() == 1 ? Scalar.All(0.299 * color.R + 0.587 * color.G + 0.114 * color.B) : new Scalar(color.B, color.G, color.R);

        /// <summary>
        /// Private helpers that share one pattern: build a source matrix, let an operation fill a
        /// new result, and wrap that result.
        /// </summary>
        extension<TColor, TDepth>(Image<TColor, TDepth> image)
            where TColor : struct, IColor
            where TDepth : new()
        {
            private Image<TColor, TDepth> Map(Action<Mat, Mat> operation)
            {
                var result = new Mat();
                // The source is the image's own matrix, so operations write only into the result
                // and never into the source.
                operation(MatOf(image), result);
                return Wrap<TColor, TDepth>(result);
            }

            private Image<TColor, TDepth> MapGray(Action<Mat, Mat> operation)
            {
                // The gray copy is disposed once the operation has produced its result.
                using var gray = GrayMat(image);
                var result = new Mat();
                operation(gray, result);
                return Wrap<TColor, TDepth>(result);
            }

            private Image<TColor, TDepth> MapLuminance(Action<Mat, Mat> operation)
            {
                // A one-channel image has no chroma, so the operation runs straight on its gray
                // values.
                if (MatOf(image).Channels() == 1)
                {
                    return image.MapGray(operation);
                }
                // The conversion to 8-bit BGR comes first because BGR2YCrCb expects three 8-bit
                // channels.
                using var ycrcb = CvType.ConvertTo<Bgr, byte>(image.Mat, typeof(TColor));
                Cv2.CvtColor(ycrcb, ycrcb, ColorConversionCodes.BGR2YCrCb);
                var planes = ycrcb.Split();
                // The operation writes the Y plane in place and leaves Cr and Cb untouched.
                operation(planes[0], planes[0]);
                Cv2.Merge(planes, ycrcb);
                // Merge copies the planes into ycrcb, so they can be disposed afterwards.
                foreach (var plane in planes) plane.Dispose();
                var result = new Mat();
                Cv2.CvtColor(ycrcb, result, ColorConversionCodes.YCrCb2BGR);
                // typeof(Bgr) tells Wrap that the result is BGR, whatever TColor is.
                return Wrap<TColor, TDepth>(result, typeof(Bgr));
            }

            private Image<TColor, TDepth> Morph(MorphTypes operation, int width, int height, int iterations)
                => image.Map((s, d) =>
                {
                    // The size is given as width then height, so (kernelSize, 1) is a horizontal
                    // line and (1, kernelSize) a vertical one.
                    using var kernel = Cv2.GetStructuringElement(MorphShapes.Rect, new Size(width, height));
                    Cv2.MorphologyEx(s, d, operation, kernel, iterations: iterations);
                });

            /// <summary>Maps every value v of channel c (0 blue, 1 green, 2 red) through f(v, k) with k the value given for that channel; a 4th channel is kept.</summary>
            private Image<TColor, TDepth> MapValues(double red, double green, double blue, Func<double, double, double> f)
                => image.MapValues((c, v) => f(v, c == 0 ? blue : c == 1 ? green : red));

            private Image<TColor, TDepth> MapValues(Func<int, double, double> f)
            {
                // Working in 8-bit lets 256 table entries cover every value; Wrap converts the
                // result back to TDepth.
                using var bytes = CvType.ConvertTo<TColor, byte>(MatOf(image), typeof(TColor));
                var channels = bytes.Channels();
                // The table is interleaved: the entry for value v in channel c sits at v *
                // channels + c, the layout of a 1x256 matrix with that many channels.
                var table = new byte[256 * channels];
                for (var v = 0; v < 256; v++)
                {
                    for (var c = 0; c < channels; c++)
                    {
                        // Channels from the fourth onward map to themselves, so an alpha channel
                        // passes through unchanged.
                        var mapped = c < 3 ? f(c, v) : v;
                        // NaN becomes 0, and other values are clamped and rounded: 280 gives 255
                        // and -3 gives 0.
                        table[v * channels + c] = double.IsNaN(mapped) ? (byte)0 : (byte)Math.Round(Math.Clamp(mapped, 0, 255));
                    }
                }
                // LUT applies a multi-channel table channel by channel, so the table has as many
                // channels as the image.
                using var lut = new Mat(1, 256, MatType.CV_8UC(channels));
                // The raw copy fills the table matrix directly, which works because a freshly
                // allocated Mat is continuous.
                Marshal.Copy(table, 0, lut.Data, table.Length);
                var result = new Mat();
                Cv2.LUT(bytes, lut, result);
                return Wrap<TColor, TDepth>(result, typeof(TColor));
            }

            /// <summary>Brightness, contrast, gamma per channel, BGR order; the last triple serves the channels after it.</summary>
            private Image<TColor, TDepth> Bcg(bool legacy, params (double Brightness, double Contrast, double Gamma)[] channels)
                => image.MapValues((c, v) =>
                {
                    // The index is capped at the last triple, so a single triple serves every
                    // channel; f is only called for c up to 2.
                    var (brightness, contrast, gamma) = channels[Math.Min(c, channels.Length - 1)];
                    // For example, contrast 1.5, brightness 0 and v 100 give 1.5 * (100 - 127.5) +
                    // 127.5 = 86.25, which is clamped to [0, 255] before gamma.
                    var x = Math.Clamp(legacy ? contrast * v + brightness : contrast * (v - 127.5) + 127.5 + brightness, 0, 255);
                    // Gamma 2 turns 86.25 into 255 * sqrt(86.25 / 255), about 148.3, which rounds
                    // to 148; a gamma of 0 or below skips this step.
                    return gamma <= 0 ? x : 255 * Math.Pow(x / 255, 1 / gamma);
                });

            private Image<TColor, TDepth> Masked(Mat mask, bool keepValues)
            {
                if (!keepValues)
                {
                    // The mask is cloned because Wrap takes over the matrix it gets, while the
                    // caller still disposes the mask.
                    return Wrap<TColor, TDepth>(mask.Clone());
                }
                // Starts from an all-zero image of the same size and type, so pixels outside the
                // mask come out black.
                var result = new Mat(image.Mat.Size(), image.Mat.Type(), Scalar.All(0));
                image.Mat.CopyTo(result, mask);
                return new Image<TColor, TDepth>(result);
            }

            private Image<TColor, TDepth> Bitwise(byte red, byte green, byte blue, Action<Mat, Mat, Mat> operation, bool not)
            {
                // A constant image of the value, in BGR order and of the image's size and type,
                // serves as the second operand and is disposed afterwards.
                using var value = new Image<TColor, TDepth>(new Mat(MatOf(image).Size(), image.Mat.Type(), new Scalar(blue, green, red)));
                return image.Bitwise(value, operation, not);
            }

            private Image<TColor, TDepth> Bitwise(Image<TColor, TDepth> other, Action<Mat, Mat, Mat> operation, bool not)
                => image.Map((s, d) =>
                {
                    operation(s, MatOf(other), d);
                    // Applying NOT after the operation turns AND, OR and XOR into NAND, NOR and
                    // XNOR.
                    if (not) Cv2.BitwiseNot(d, d);
                });

            /// <summary>Fills with <paramref name="fill"/> each contour of the blob image for which <paramref name="select"/> holds.</summary>
            private Image<TColor, TDepth> EditBlobs(int? kernelSize, int cannyLowerThreshold, int cannyUpperThreshold,
                ContourType contourType, Func<CvPoint[], Mat, bool> select, double fill)
            {
                // The binary image is edited in place and then handed to Wrap, which takes it
                // over.
                var binary = BinaryBlobs(image, kernelSize, cannyLowerThreshold, cannyUpperThreshold);
                var mode = contourType == ContourType.External ? RetrievalModes.External : RetrievalModes.List;
                // ApproxNone keeps every border point, which TouchesBorder needs in order to see a
                // pixel lying on the image edge.
                Cv2.FindContours(binary, out var contours, out _, mode, ContourApproximationModes.ApproxNone);
                // Thickness -1 fills each selected contour's whole interior with fill, so 0 erases
                // a blob and 255 makes it solid.
                Cv2.DrawContours(binary, contours.Where(c => select(c, binary)), -1, Scalar.All(fill), -1);
                return Wrap<TColor, TDepth>(binary);
            }
        }

        #endregion
    }
}
