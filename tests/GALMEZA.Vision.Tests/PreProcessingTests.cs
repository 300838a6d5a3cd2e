/*
 * Tests the chain that runs a step's enabled preprocesses on the capture within its ROIs, and the
 * utilities that cut out the reference template and the processable zone of the capture. Every
 * model uses Sample as the capture: a 40x40 image with background (40, 80, 120) in B, G, R order,
 * a white square covering 10 to 29, and one white noise pixel at (3, 3). Step and Pre build
 * template match steps whose preprocesses come from the catalog in array order. Px reads results,
 * which are checked against exact values or against inequalities that tolerate the details of a
 * filter.
 */
using System.Drawing;
using Emgu.CV;
using Emgu.CV.Structure;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.DB;
using GALMEZA.Vision.DB.Interfaces;
using GALMEZA.Vision.ImageProcessing;
using GALMEZA.Vision.Utilities;
using Xunit;

namespace GALMEZA.Vision.Tests
{
    public class PreProcessingTests
    {
        /// <summary>
        /// FromArgb takes R, G, B, so in the BGR images this colour reads back as (40, 80, 120).
        /// </summary>
        private static readonly Color Background = Color.FromArgb(120, 80, 40);

        /// <summary>A 40x40 image: dim background, a white square (10..29) and one white noise pixel at (3, 3).</summary>
        private static Bitmap Sample()
        {
            var bitmap = new Bitmap(40, 40);
            using var graphics = Graphics.FromImage(bitmap);
            graphics.Clear(Background);
            graphics.FillRectangle(Brushes.White, 10, 10, 20, 20);
            bitmap.SetPixel(3, 3, Color.White);
            return bitmap;
        }

        /// <summary>
        /// Each preprocess gets its array index as its Position, so the chain order is the order of
        /// the arguments.
        /// </summary>
        private static Vstep Step(IEnumerable<IRoiDefinition> rois, params Preprocess[] preprocesses)
        {
            var step = Drawn.Step(ProcessType.TemplateMatch, rois);
            step.Process.Preprocesses.AddRange(preprocesses.Select((p, i) => { p.Position = i; return p; }));
            return step;
        }

        /// <summary>
        /// The tuples override the catalog defaults by name; ToDictionary throws if the same name
        /// appears twice.
        /// </summary>
        private static Preprocess Pre(PreprocessType type, bool enabled = true, params (string Name, object Value)[] values)
        {
            var preprocess = PreprocessVisionDbCatalog.GeneratePreprocess(type, true, values.ToDictionary(v => v.Name, v => v.Value));
            preprocess.IsEnabled = enabled;
            return preprocess;
        }

        /// <summary>
        /// Each call draws a new Sample capture, uses no offset and turns preprocessing on; the
        /// reference is given only when a test needs a template.
        /// </summary>
        private static ProcessModel Model(Vstep step, DataOutsideRoiCondition condition, int rotation = 0, Bitmap reference = null)
            => new(step, new ProcessBitmapSet(reference, Sample()), condition, new ExplicitProcessParameters(true, Point.Empty, rotation, ProcessImageType.Capture));

        /// <summary>
        /// Mat.At takes row then column, so y comes first here; the tuple follows the channel order
        /// B, G, R.
        /// </summary>
        private static (int B, int G, int R) Px(Image<Bgr, byte> image, int x, int y)
        {
            var v = image.Mat.At<OpenCvSharp.Vec3b>(y, x);
            return (v.Item0, v.Item1, v.Item2);
        }

        /// <summary>
        /// The chain converts to grayscale, then binarizes at 100, then holds a bitwise operation
        /// that is disabled. The expected values below match grayscale and binarization only, so
        /// the disabled step must not run.
        /// </summary>
        private static readonly Preprocess[] GrayBinarizeAndDisabledNot =
        {
            Pre(PreprocessType.ToGrayscale),
            Pre(PreprocessType.Binarize, true, ("threshold", 100)),
            Pre(PreprocessType.SelectBitwiseOperation, false)
        };

        /// <summary>
        /// The ROIs are (0, 0, 10, 10) and (20, 10, 10, 10). Discard crops to their bounding box, x
        /// 0 to 30 and y 0 to 20, which gives 30x20; the other two conditions keep 40x40. The
        /// background's grey level is about 87, which is below 100, so it binarizes to black at (5,
        /// 5). The noise pixel at (3, 3) and the square at (22, 12) stay white. (15, 5) lies
        /// outside both ROIs: under Keep it keeps its colour, otherwise it is zero.
        /// </summary>
        [Theory]
        [InlineData(DataOutsideRoiCondition.Keep, 40, 40)]
        [InlineData(DataOutsideRoiCondition.SetToZero, 40, 40)]
        [InlineData(DataOutsideRoiCondition.Discard, 30, 20)]
        public async Task PreProcessImage_ChangesOnlyTheRois_OutsideAsTheConditionSays(DataOutsideRoiCondition condition, int width, int height)
        {
            var rois = new[] { new RectangularRoiDefinition(new Rectangle(0, 0, 10, 10)), new RectangularRoiDefinition(new Rectangle(20, 10, 10, 10)) };
            using var model = Model(Step(rois, GrayBinarizeAndDisabledNot), condition);

            var result = ImagePreProcessing.PreProcessImage<Bgr, byte>(model);
            // The asynchronous entry point, given null as its second argument, must produce
            // exactly the same bytes as the synchronous one.
            var asynchronous = await ImagePreProcessing.PreProcessImageAsync<Bgr, byte>(model, null);

            Assert.Equal(new Size(width, height), result.Size);
            Assert.Equal(result.Mat.ToBytes(), asynchronous.Mat.ToBytes());
            Assert.Equal((255, 255, 255), Px(result, 22, 12));
            Assert.Equal((255, 255, 255), Px(result, 3, 3));
            Assert.Equal((0, 0, 0), Px(result, 5, 5));
            var outside = Px(result, 15, 5);
            Assert.Equal(condition == DataOutsideRoiCondition.Keep ? (40, 80, 120) : (0, 0, 0), outside);
        }

        [Fact]
        public void PreProcessImage_WithoutRoi_ProcessesTheWholeImage_AndRotatesARotatedModel()
        {
            // With no ROI the whole image is processed, so (15, 5) is binarized to black as well.
            var whole = ImagePreProcessing.PreProcessImage<Bgr, byte>(Model(Step(new IRoiDefinition[0], GrayBinarizeAndDisabledNot), DataOutsideRoiCondition.Keep));
            Assert.Equal((0, 0, 0), Px(whole, 15, 5));
            Assert.Equal((255, 255, 255), Px(whole, 3, 3));

            var roi = new RectangularRoiDefinition(new Rectangle(0, 30, 10, 10));
            // With a rotation of 90 the noise pixel at (3, 3) is expected at (3, 36), the mapping
            // (x, y) to (y, 39 - x). That point lies inside the ROI (0, 30, 10, 10).
            var rotated = ImagePreProcessing.PreProcessImage<Bgr, byte>(Model(Step(new[] { roi }, Pre(PreprocessType.None)), DataOutsideRoiCondition.Keep, rotation: 90));
            Assert.Equal((255, 255, 255), Px(rotated, 3, 36));
            using var point = Model(Step(new[] { roi }, Pre(PreprocessType.None)), DataOutsideRoiCondition.Keep, rotation: -90);
            // A point ROI added to a model rotated by -90 must make preprocessing throw
            // InvalidOperationException.
            point.Roi.Definitions.Add(new PointRoiDefinition(new PointF(5, 5)));
            Assert.Throws<InvalidOperationException>(() => ImagePreProcessing.PreProcessImage<Bgr, byte>(point));
        }

        /// <summary>
        /// Each row gives a preprocess type, its parameter overrides and a check of its effect on
        /// Sample. Worked values from the background (40, 80, 120): brightness 50 gives (90, 130,
        /// 170); per-channel brightness of 10, 20 and 30 gives (50, 100, 150); LogicalNot gives 255
        /// minus each channel, (215, 175, 135); adding 10 gives (50, 90, 130); ValueGreater than
        /// 100 leaves only red, since 120 &gt; 100, at 255; extracting the red plane puts 120 in
        /// every channel; a horizontal flip moves the noise pixel from (3, 3) to (36, 3).
        /// </summary>
        public static TheoryData<PreprocessType, (string, object)[], Func<Image<Bgr, byte>, bool>> Cases => new()
        {
            { PreprocessType.None, new (string, object)[0], r => Px(r, 0, 0).Equals((40, 80, 120)) },
            { PreprocessType.ExtractPlane, new[] { ("planeType", (object)"Red") }, r => Px(r, 0, 0).Equals((120, 120, 120)) },
            { PreprocessType.ToGrayscale, new (string, object)[0], r => Px(r, 0, 0).B == Px(r, 0, 0).R && Px(r, 0, 0).R is > 40 and < 120 },
            { PreprocessType.Binarize, new (string, object)[0], r => Px(r, 0, 0).Equals((0, 0, 0)) && Px(r, 15, 15).Equals((255, 255, 255)) },
            { PreprocessType.SetBrightnessContrastGamma, new[] { ("brightness", (object)50) }, r => Px(r, 0, 0).Equals((90, 130, 170)) },
            { PreprocessType.SetBrightnessContrastGamma_Clone, new[] { ("brightness", (object)50) }, r => Px(r, 0, 0).Equals((90, 130, 170)) },
            { PreprocessType.SetBrightnessContrastGammaPerChannel, new[] { ("brightness", (object)10), ("brightnessGreen", 20), ("brightnessRed", 30) }, r => Px(r, 0, 0).Equals((50, 100, 150)) },
            { PreprocessType.SetBrightnessContrastGammaPerChannel_Clone, new[] { ("brightness", (object)10), ("brightnessGreen", 20), ("brightnessRed", 30) }, r => Px(r, 0, 0).Equals((50, 100, 150)) },
            { PreprocessType.Denoise, new[] { ("filter", (object)"Median") }, r => Px(r, 3, 3).Equals((40, 80, 120)) },
            { PreprocessType.AdaptiveFilterDenoise, new[] { ("filterStrength", (object)60) }, r => Px(r, 3, 3).R < 200 },
            { PreprocessType.BilateralFilterDenoise, new (string, object)[0], r => Px(r, 9, 15).R < 140 && Px(r, 15, 15).R > 240 },
            { PreprocessType.SelectBitwiseOperation, new[] { ("operation", (object)"LogicalNot") }, r => Px(r, 0, 0).Equals((215, 175, 135)) },
            { PreprocessType.SelectBitwiseOperation, new[] { ("operation", (object)"LogicalAND"), ("usePixelValue", true), ("red", 255) }, r => Px(r, 0, 0).Equals((0, 0, 120)) },
            { PreprocessType.SelectMorphoOperation, new[] { ("operation", (object)"Dilation") }, r => Px(r, 9, 9).Equals((255, 255, 255)) },
            { PreprocessType.SelectComparisonOperation, new[] { ("operation", (object)"ValueGreater"), ("red", 100), ("green", 100), ("blue", 100) }, r => Px(r, 0, 0).Equals((0, 0, 255)) },
            { PreprocessType.SelectMathOperation, new[] { ("operation", (object)"Addition"), ("red", 10), ("green", 10), ("blue", 10) }, r => Px(r, 0, 0).Equals((50, 90, 130)) },
            { PreprocessType.SelectAdvancedMorphoOperation, new[] { ("operation", (object)"RemoveSmallObjects"), ("blobAreaLimit", 5) }, r => Px(r, 3, 3).Equals((0, 0, 0)) && Px(r, 15, 15).Equals((255, 255, 255)) },
            { PreprocessType.SelectEdgeDetectionOperation, new (string, object)[0], r => (Px(r, 9, 15).R == 255 || Px(r, 10, 15).R == 255) && Px(r, 15, 15).R == 0 },
            { PreprocessType.SelectTransformImage, new[] { ("flipHorizontal", (object)true) }, r => Px(r, 36, 3).Equals((255, 255, 255)) },
            { PreprocessType.Sharpen, new (string, object)[0], r => Px(r, 9, 15).R < 120 },
            { PreprocessType.HistogramEqualization, new (string, object)[0], r => !Px(r, 0, 0).Equals((40, 80, 120)) },
            { PreprocessType.SetColorThreshold, new[] { ("minValueRed", (object)100), ("maxValueRed", 130) }, r => Px(r, 0, 0).Equals((255, 255, 255)) && Px(r, 15, 15).Equals((0, 0, 0)) },
            { PreprocessType.SetGrayThreshold, new (string, object)[0], r => Px(r, 0, 0).Equals((255, 255, 255)) && Px(r, 15, 15).Equals((0, 0, 0)) },
            { PreprocessType.SetThinning, new (string, object)[0], r => Px(r, 10, 10).R == 0 && Px(r, 19, 19).R == 255 },
            { PreprocessType.LocalVarianceThreshold, new (string, object)[0], r => Px(r, 15, 15).R == 255 && Px(r, 1, 35).R == 0 },
            { PreprocessType.Normalize, new (string, object)[0], r => Px(r, 0, 0).B == 0 },
            { PreprocessType.HysteresisThreshold, new[] { ("minValue", (object)100), ("maxValue", 200) }, r => Px(r, 15, 15).R == 255 && Px(r, 0, 0).R == 0 },
            { PreprocessType.AdaptiveThreshold, new (string, object)[0], r => Px(r, 10, 10).R != Px(r, 9, 9).R },
            { PreprocessType.AdaptiveHistogramEqualization, new (string, object)[0], r => !Px(r, 0, 0).Equals((40, 80, 120)) },
            { PreprocessType.SkewCorrection, new (string, object)[0], r => Px(r, 20, 20).Equals((255, 255, 255)) },
            { PreprocessType.SkewCorrection, new[] { ("useCannyEdgeDetector", (object)true), ("customCannyHigherThreshold", 150) }, r => Px(r, 20, 20).Equals((255, 255, 255)) },
            { PreprocessType.UnsharpMasking, new (string, object)[0], r => Px(r, 9, 15).R < 120 },
            { PreprocessType.DCTDenoise, new (string, object)[0], r => Px(r, 3, 3).R < 255 }
        };

        [Theory]
        [MemberData(nameof(Cases))]
        public void PreProcessImage_EachPreprocessTypeGivesItsEffect(PreprocessType type, (string, object)[] values, Func<Image<Bgr, byte>, bool> effect)
        {
            // Each case runs one enabled preprocess on the whole image, with no ROI, under Keep.
            var result = ImagePreProcessing.PreProcessImage<Bgr, byte>(Model(Step(new IRoiDefinition[0], Pre(type, true, values)), DataOutsideRoiCondition.Keep));

            // On failure the message shows four samples: the background, the noise pixel, the
            // background just left of the square's edge at x = 9, and the square's centre.
            Assert.True(effect(result), $"{type}: {Px(result, 0, 0)} {Px(result, 3, 3)} {Px(result, 9, 15)} {Px(result, 15, 15)}");
        }

        [Fact]
        public void PreProcessImage_RefusesABitwiseOperationWithoutItsSecondImage()
        {
            // LogicalAND with no pixel value needs a second image, and the model supplies none, so
            // ArgumentNullException is expected.
            var step = Step(new IRoiDefinition[0], Pre(PreprocessType.SelectBitwiseOperation, true, ("operation", "LogicalAND")));

            Assert.Throws<ArgumentNullException>(() => ImagePreProcessing.PreProcessImage<Bgr, byte>(Model(step, DataOutsideRoiCondition.Keep)));
        }

        [Fact]
        public void ProcessRoiUtilities_GiveTheTemplateOfTheReference_AndTheProcessableZoneOfTheCapture()
        {
            // The red square in the reference covers 12 to 15; the rest of the new Bitmap is
            // transparent black, which reads as (0, 0, 0).
            var reference = new Bitmap(40, 40);
            using (var graphics = Graphics.FromImage(reference))
                graphics.FillRectangle(Brushes.Red, 12, 12, 4, 4);
            // The outer rectangle (5, 5, 30, 30) is the zone searched in the capture, and the
            // inner rectangle (10, 10, 8, 8) is the template cut from the reference.
            var dual = new DualRectangularRoiDefinition(new Rectangle(5, 5, 30, 30), new Rectangle(10, 10, 8, 8));
            using var model = Model(Step(new[] { dual }), DataOutsideRoiCondition.Keep, reference: reference);

            var template = ProcessRoiUtilities.GetTemplateBitmap<Bgr, byte>(model);
            using var manager = ProcessRoiUtilities.GetProcessableImgManager(model);
            var processable = manager.GetRoiOnlyCopy();

            // The template is 8x8. Its point (3, 3) maps to reference (13, 13), inside the red
            // square, while (0, 0) maps to (10, 10), outside it.
            Assert.Equal(new Size(8, 8), template.Size);
            Assert.Equal((0, 0, 255), Px(template, 3, 3));
            Assert.Equal((0, 0, 0), Px(template, 0, 0));
            // The processable zone is 30x30. Its point (5, 5) maps to capture (10, 10), the corner
            // of the white square.
            Assert.Equal(new Size(30, 30), processable.Size);
            Assert.Equal((255, 255, 255), Px(processable, 5, 5));
            var step = Step(new[] { new RectangularRoiDefinition(new Rectangle(0, 0, 5, 5)) });
            step.Process.ProcessMethod = ProcessVisionDbCatalog.CreateProcessMethod(ProcessType.ContourBlobCount);
            // A contour blob count step with a plain rectangle has no template, so null is
            // expected.
            Assert.Null(ProcessRoiUtilities.GetTemplateBitmap<Bgr, byte>(Model(step, DataOutsideRoiCondition.Keep)));
        }

        [Theory]
        [InlineData(6, 4, 0)]
        [InlineData(0, 0, 10)]
        public void TemplateBitmap_OfAMovedPart_IsTheInnerZoneOfThePreprocessedReferenceAtItsOwnPlace(int dx, int dy, int rotation)
        {
            var reference = new Bitmap(120, 90);
            using (var graphics = Graphics.FromImage(reference))
            {
                graphics.Clear(Color.Red);
                graphics.FillEllipse(Brushes.Blue, 45, 35, 20, 15);
            }
            // The ROI is a dual rectangle around the blue ellipse. The red plane is extracted,
            // then binarized, so the template is compared after preprocessing.
            var step = Step(new[] { new DualRectangularRoiDefinition(new Rectangle(20, 15, 80, 60), new Rectangle(40, 30, 35, 30)) },
                Pre(PreprocessType.ExtractPlane, true, ("planeType", "Red")), Pre(PreprocessType.Binarize));
            ProcessModel At(Point offset, int angle) => new(step, new ProcessBitmapSet(reference, Sample()), DataOutsideRoiCondition.Keep, new ExplicitProcessParameters(true, offset, angle, ProcessImageType.Capture));
            using var still = At(Point.Empty, 0);
            using var moved = At(new Point(dx, dy), rotation);

            using var expected = ProcessRoiUtilities.GetTemplateBitmap<Bgr, byte>(still);
            using var template = ProcessRoiUtilities.GetTemplateBitmap<Bgr, byte>(moved);

            // An L1 norm of 0 means the two templates match pixel for pixel. The template is
            // therefore cut from the reference at its own place, whatever offset or rotation the
            // model carries.
            Assert.Equal(0, OpenCvSharp.Cv2.Norm(expected.Mat, template.Mat, OpenCvSharp.NormTypes.L1));
            // The moved model still reports its offset and rotation. This rules out the models
            // matching only because those values were dropped.
            Assert.Equal((new Point(dx, dy), rotation), (moved.Roi.Offset, moved.Roi.Rotation));
        }
    }
}
