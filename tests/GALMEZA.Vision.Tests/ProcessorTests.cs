/*
 * Runs each process type on images drawn with OpenCvSharp or Emgu CV, through Drawn.Step and
 * Drawn.Run, and checks the result type, the judgement and the measured values. The processes
 * covered are template and feature matching, the fiducial manager's offset and rotation, blob
 * counting and measuring, lines, colour, intensity, chessboard tiles, pointer lines and angles,
 * and OCR. Pointer draws a thick pointer, and DistanceToLine measures how far a point lies from a
 * line. TextRecognitionTests reloads the vision settings from the settings file shipped with the
 * tests before each test, so OCR finds its tessdata.
 */
using System.Drawing;
using System.Text.Json;
using Emgu.CV;
using Emgu.CV.Structure;
using GALMEZA.Settings.Manager;
using GALMEZA.Vision.Core.ImageProcessing;
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.DB;
using GALMEZA.Vision.DB.Interfaces;
using GALMEZA.Vision.Managers;
using GALMEZA.Vision.Models;
using GALMEZA.Vision.Models.ProcessResults;
using GALMEZA.Vision.Utilities;
using OpenCvSharp;
using Xunit;
using Point = System.Drawing.Point;
using Rect = OpenCvSharp.Rect;

namespace GALMEZA.Vision.Tests
{
    /// <summary>Each process type run through the factory on drawn images.</summary>
    public class ProcessorTests
    {
        [Fact]
        public void TemplateMatch_FindsTheReferenceTemplateInTheCapture_AndFailsWhereItIsAbsent()
        {
            // A ring of radius 12 centred at (x+15, y+15) with a diagonal from (x, y) to (x+30,
            // y+30).
            static void Mark(Mat m, int x, int y)
            {
                Cv2.Circle(m, new(x + 15, y + 15), 12, Scalar.White, 3);
                Cv2.Line(m, new(x, y), new(x + 30, y + 30), Scalar.White, 2);
            }
            // The outer rectangle (x 20..180, y 10..140) is searched; the inner one (x 55..95, y
            // 35..75) is the template cut from the reference, whose mark at (60, 40) lies inside
            // it.
            var step = Drawn.Step(ProcessType.TemplateMatch, new[] { new DualRectangularRoiDefinition(new Rectangle(20, 10, 160, 130), new Rectangle(55, 35, 40, 40)) }, ("Percentage", 90));
            var reference = Drawn.Image(m => Mark(m, 60, 40));

            // The capture's mark is moved by (20, 15), so the template's top-left goes from (55,
            // 35) to the expected (75, 50).
            var found = Assert.IsType<ProcessRangeResult<double>>(Drawn.Run(step, reference, Drawn.Image(m => Mark(m, 80, 55))));
            // A filled square stands where the mark would be.
            var absent = Drawn.Run(step, reference, Drawn.Image(m => Cv2.Rectangle(m, new Rect(70, 50, 30, 30), Scalar.White, -1)));

            Assert.True(found.Judge(), found.Details);
            // The score must reach the Percentage setting of 90.
            Assert.InRange(found.Value, 90, 100);
            Assert.Equal(new Point(75, 50), Assert.IsType<TemplateMatchInfo>(found.Objects.Single().BlobInfo).TopLeft);
            Assert.False(absent.Judge());
        }

        [Fact]
        public void FiducialManager_MeasuresTheOffsetAndRotationOfTheMark_AndALaterStepFindsItsZoneWithThem()
        {
            // Draws a 44x16 bar at (68+dx, 62+dy) on a 200x150 image, then rotates the whole image
            // by the given angle.
            static Bitmap Bar(int dx, int dy, double rotation)
            {
                using var image = new Image<Bgr, byte>(200, 150);
                Cv2.Rectangle(image.Mat, new Rect(68 + dx, 62 + dy, 44, 16), Scalar.White, -1);
                using var rotated = GALMEZAImaging.ImageRotation(image, rotation);
                return rotated.ToBitmap();
            }
            var fiducial = Drawn.Step(ProcessType.FiducialIdentification, new[] { new DualRectangularRoiDefinition(new Rectangle(20, 15, 160, 120), new Rectangle(60, 50, 60, 40)) },
                ("Percentage", 50), ("CompensateAngle", true));
            fiducial.IsFiducial = true;
            var manager = new FiducialManager(new Vprocess { Vsteps = { fiducial } });
            // The reference is the unmoved bar; the capture is moved by (12, 8) and rotated by 10.
            manager.SetBitmapSet(new ProcessBitmapSet(Bar(0, 0, 0), Bar(12, 8, 10)));

            var result = manager.GetFiducialData();

            Assert.Equal(0, result.RoiPosition);
            // The measured rotation comes back as -10 for an image rotated by 10, and the later
            // step receives it as is.
            Assert.Equal(-10, result.Rotation);
            Assert.InRange(result.Offset.X, 11, 13);
            Assert.InRange(result.Offset.Y, 7, 9);
            // The later zone covers the unmoved bar; given the fiducial's offset and rotation, it
            // finds the moved bar and reports it at the reference's centre (90, 70), the middle of
            // x 68..112 and y 62..78, with near-zero rotation.
            var later = Drawn.Step(ProcessType.BlobInfo, new[] { new RectangularRoiDefinition(new Rectangle(60, 50, 60, 40)) });
            var blob = Drawn.Run(later, Bar(0, 0, 0), Bar(12, 8, 10), offset: result.Offset, rotation: result.Rotation).Objects.Single().BlobInfo;
            Assert.InRange(blob.Rotation, -1.5, 1.5);
            Assert.InRange(blob.Center.X, 89, 91);
            Assert.InRange(blob.Center.Y, 69, 71);
        }

        [Fact]
        public void ContourBlobCount_CountsTheDrawnBlobs_IndexedFromTheReferencePoint()
        {
            // Besides the rectangle, a point at (190, 75) on the right; the LocationReference
            // sweep indexes blobs from that point, so the nearest circle (x=150) comes first.
            var step = Drawn.Step(ProcessType.ContourBlobCount, new IRoiDefinition[] { new RectangularRoiDefinition(new Rectangle(10, 10, 180, 130)), new PointRoiDefinition(new PointF(190, 75)) },
                ("ExpectedMin", 3), ("ExpectedMax", 3), ("SweepDirection", BlobCountSweepMode.LocationReference), ("ShowIndices", true));
            var capture = Drawn.Image(m => { foreach (var x in new[] { 30, 90, 150 }) Cv2.Circle(m, new(x, 75), 12, Scalar.White, -1); });

            var result = Assert.IsType<ProcessRangeResult<uint>>(Drawn.Run(step, null, capture));

            Assert.True(result.Judge(), result.Details);
            Assert.Equal(new[] { 150, 90, 30 }, result.Objects.OrderBy(o => o.BlobInfo.Index).Select(o => o.BlobInfo.Center.X));
        }

        [Fact]
        public void WatershedBlobCount_SplitsTouchingBlobs_IndexedTopToBottom()
        {
            // The count must be exactly 3, which needs the two touching circles below to be split.
            var step = Drawn.Step(ProcessType.WaterShedBlobCount, new[] { new RectangularRoiDefinition(new Rectangle(10, 10, 180, 130)) }, ("ExpectedMin", 3), ("ExpectedMax", 3));
            var capture = Drawn.Image(m =>
            {
                // Two radius-20 circles with centres 32 apart overlap into one white region; the
                // third circle stands alone lower right.
                Cv2.Circle(m, new(60, 50), 20, Scalar.White, -1);
                Cv2.Circle(m, new(92, 50), 20, Scalar.White, -1);
                Cv2.Circle(m, new(140, 110), 15, Scalar.White, -1);
            });

            var result = Assert.IsType<ProcessRangeResult<uint>>(Drawn.Run(step, null, capture));

            Assert.True(result.Judge(), result.Details);
            var centres = result.Objects.OrderBy(o => o.BlobInfo.Index).Select(o => o.BlobInfo.Center).ToList();
            // The two split blobs lie on either side of x=76, the midpoint of centres 60 and 92,
            // and both sit near y=50; the circle at y=110 is indexed last.
            Assert.True(centres[0].X < 76 && centres[1].X > 76 && Math.Abs(centres[0].Y - 50) <= 2 && Math.Abs(centres[1].Y - 50) <= 2, string.Join(" ", centres));
            Assert.Equal(new Point(140, 110), centres[2]);
        }

        [Fact]
        public void LineCount_CountsEachDrawnLineOnce()
        {
            var step = Drawn.Step(ProcessType.LineCount, new[] { new RectangularRoiDefinition(new Rectangle(5, 5, 190, 140)) }, ("ExpectedMin", 3), ("ExpectedMax", 3));
            var capture = Drawn.Image(m =>
            {
                // A horizontal, a vertical and a diagonal line, each 3 px thick; a count of
                // exactly 3 means each thick line is counted once.
                Cv2.Line(m, new(20, 30), new(180, 30), Scalar.White, 3);
                Cv2.Line(m, new(150, 45), new(150, 135), Scalar.White, 3);
                Cv2.Line(m, new(20, 130), new(110, 50), Scalar.White, 3);
            });

            var result = Assert.IsType<ProcessRangeResult<uint>>(Drawn.Run(step, null, capture));

            Assert.True(result.Judge(), result.Details);
            Assert.Equal(3, result.Objects.Count);
        }

        [Fact]
        public void BlobColor_PassesForTheExpectedHue_AndFailsForAnother()
        {
            // Scalar(255, 0, 0) is blue in OpenCV's BGR order, drawn on a white background.
            var capture = Drawn.Image(m => Cv2.Circle(m, new(100, 75), 25, new Scalar(255, 0, 0), -1), background: 255);
            // Hue uses OpenCV's 0..179 scale, where blue is 120 and green is 60.
            IProcessResult Run(int hue) => Drawn.Run(Drawn.Step(ProcessType.BlobColor, new[] { new RectangularRoiDefinition(new Rectangle(50, 25, 100, 100)) },
                ("Hue", hue), ("Saturation", 255), ("Value", 255)), null, capture);

            var blue = Assert.IsType<ProcessColorResult>(Run(120));

            Assert.True(blue.Judge(), blue.Details);
            Assert.InRange(blue.Resulting.Hue, 119, 121);
            Assert.False(Run(60).Judge());
        }

        [Fact]
        public void BlobInfo_ReportsTheBlobsCentreAndArea()
        {
            // The area must fall between 1600 and 1800.
            var step = Drawn.Step(ProcessType.BlobInfo, new[] { new RectangularRoiDefinition(new Rectangle(30, 20, 120, 100)) }, ("MinArea", 1600), ("MaxArea", 1800));
            var capture = Drawn.Image(m => Cv2.Rectangle(m, new Rect(50, 40, 60, 30), Scalar.White, -1));

            var result = Assert.IsType<ProcessRangeResult<double>>(Drawn.Run(step, null, capture));

            Assert.True(result.Judge(), result.Details);
            var blob = result.Objects.Single().BlobInfo;
            // The filled 60x30 rectangle covers pixels x 50..109 and y 40..69, so its outline
            // encloses 59 × 29 = 1711, with the centre at (79.5, 54.5).
            Assert.Equal(59 * 29, blob.Area);
            Assert.InRange(blob.Center.X, 79, 80);
            Assert.InRange(blob.Center.Y, 54, 55);
        }

        [Fact]
        public void BlobIntensity_PassesInItsRange_AndFailsOutOfIt()
        {
            // A filled circle of grey level 100.
            var capture = Drawn.Image(m => Cv2.Circle(m, new(100, 75), 25, Scalar.All(100), -1));
            IProcessResult Run(int min, int max) => Drawn.Run(Drawn.Step(ProcessType.BlobIntensity, new[] { new RectangularRoiDefinition(new Rectangle(50, 25, 100, 100)) },
                ("MinIntensity", min), ("MaxIntensity", max)), null, capture);

            var inRange = Assert.IsType<ProcessRangeResult<double>>(Run(95, 105));

            Assert.True(inRange.Judge(), inRange.Details);
            Assert.Equal(100, inRange.Value, 0.5);
            Assert.False(Run(150, 255).Judge());
        }

        [Fact]
        public void TilesCount_CountsTheTilesOfADrawnChessboard()
        {
            // The zone (x 20..180, y 15..135) holds the 5x4 board of 20 px squares that starts at
            // (40, 35).
            var step = Drawn.Step(ProcessType.TilesCount, new[] { new RectangularRoiDefinition(new Rectangle(20, 15, 160, 120)) }, ("ExpectedMin", 20), ("ExpectedMax", 20));
            var capture = Drawn.Image(m =>
            {
                // Squares where row+column is even are drawn black on white, which leaves 10 black
                // and 10 white squares; the step expects all 20.
                for (var row = 0; row < 4; row++)
                    for (var column = 0; column < 5; column++)
                        if ((row + column) % 2 == 0)
                            Cv2.Rectangle(m, new Rect(40 + 20 * column, 35 + 20 * row, 20, 20), Scalar.Black, -1);
            }, background: 255);

            var result = Assert.IsType<ProcessRangeResult<uint>>(Drawn.Run(step, null, capture));

            Assert.True(result.Judge(), result.Details);
            Assert.Equal(20u, result.Value);
        }

        [Fact]
        public void PointerCenterLine_FindsTheAxisOfTheDrawnPointer()
        {
            // An annulus at (100, 75) with radii 10 and 65, around the pointer's pivot.
            var step = Drawn.Step(ProcessType.PointerCenterLine, new[] { new AnnulusRoiDefinition(new PointF(100, 75), 10, 65) });

            // A pointer at 30 degrees runs from (100, 75) to (100 + 60·cos 30°, 75 − 60·sin 30°) =
            // (152, 45).
            var result = Drawn.Run(step, null, Drawn.Image(m => Pointer(m, 30)));
            // The same capture run with preprocess off must still give a line through the pivot.
            var unprocessed = Drawn.Run(step, null, Drawn.Image(m => Pointer(m, 30)), preprocess: false);

            Assert.True(result.Judge(), result.Details);
            var line = Assert.IsType<LineInfo>(result.Objects.Single().BlobInfo);
            // Folds the rotation into 0..180: a pointer at 30 degrees counter-clockwise is a
            // direction of −30 degrees in y-down image coordinates, which folds to 150.
            Assert.InRange((line.Rotation % 180 + 180) % 180, 148, 152);
            Assert.InRange(DistanceToLine(new Point(100, 75), line), 0, 2);
            Assert.InRange(DistanceToLine(new Point(100, 75), Assert.IsType<LineInfo>(unprocessed.Objects.Single().BlobInfo)), 0, 2);
        }

        [Theory]
        [InlineData(180, -90)]
        [InlineData(75, 15)]
        public void PointerAngle_MeasuresThePreviousStepsLineAgainstTheChaplet(double rest, double expected)
        {
            // The shared manager keeps the center-line step's result, so the angle step can read
            // it through StepId 1.
            var manager = new VisionObjectManager();
            var centerLine = Drawn.Step(ProcessType.PointerCenterLine, new[] { new AnnulusRoiDefinition(new PointF(100, 75), 10, 65) });
            Assert.True(Drawn.Run(centerLine, null, Drawn.Image(m => Pointer(m, rest)), manager).Judge());
            // The second region, a rectangle of ShapeType.None, surrounds (100, 14), where the
            // chaplet circle is drawn.
            var angle = Drawn.Step(ProcessType.PointerAngle, new IRoiDefinition[] { new AnnulusRoiDefinition(new PointF(100, 75), 10, 65), new RectangularRoiDefinition(new Rectangle(88, 2, 24, 24), ShapeType.None) },
                ("StepId", 1), ("MinAngle", -180), ("MaxAngle", 180));
            // Id 2 keeps this step apart from the center-line step that StepId 1 refers to.
            angle.Id = 2;
            angle.Process.Preprocesses.Add(PreprocessVisionDbCatalog.GeneratePreprocess(PreprocessType.SelectEdgeDetectionOperation, true, null));

            // The capture draws a pointer at 60 and the chaplet at the top, yet the expected
            // values equal 90 minus the earlier step's angle: 90 − 75 = 15 and 90 − 180 = −90.
            var result = Assert.IsType<ProcessRangeResult<double>>(Drawn.Run(angle, null, Drawn.Image(m => { Pointer(m, 60); Cv2.Circle(m, new(100, 14), 7, Scalar.White, -1); }), manager));

            Assert.True(result.Judge(), result.Details);
            Assert.InRange(result.Value, expected - 1.5, expected + 1.5);
            // The chaplet's centre is reported as an object of its own.
            Assert.Equal(new Point(100, 14), result.Objects.Single(o => o.Name == "Chaplet Center").BlobInfo.Center);
        }

        [Theory]
        [InlineData(ProcessType.BriskTemplateMatch)]
        [InlineData(ProcessType.ORBTemplateMatch)]
        [InlineData(ProcessType.SIFTTemplateMatch)]
        [InlineData(ProcessType.AKAZETemplateMatch)]
        public void FeatureMatch_LocatesTheReferenceInTheShiftedCapture_WholeOrInASearchZone_AndRefusesAnotherImage(ProcessType type)
        {
            static void Texture(Mat m, int dx, int dy)
            {
                // The fixed seed draws the same texture in the reference and the capture, which
                // differ only by the offset.
                var random = new Random(7);
                // random.Next(-1, 3) | 1 turns -1, 0, 1, 2 into -1, 1, 1, 3, so each circle is
                // filled or 1 or 3 px thick.
                for (var i = 0; i < 40; i++)
                    Cv2.Circle(m, new(random.Next(20, 180) + dx, random.Next(20, 130) + dy), random.Next(3, 12), Scalar.All(random.Next(60, 256)), random.Next(-1, 3) | 1);
                for (var i = 0; i < 20; i++)
                    Cv2.Line(m, new(random.Next(10, 190) + dx, random.Next(10, 140) + dy), new(random.Next(10, 190) + dx, random.Next(10, 140) + dy), Scalar.All(random.Next(60, 256)), 2);
            }

            var reference = Drawn.Image(m => Texture(m, 0, 0));
            var zoned = Drawn.Step(type, new[] { new RectangularRoiDefinition(new Rectangle(40, 30, 160, 140)) });

            var whole = Drawn.Run(Drawn.Step(type, Array.Empty<IRoiDefinition>()), reference, Drawn.Image(m => Texture(m, 10, 6)));
            var inZone = Drawn.Run(zoned, reference, Drawn.Image(m => Texture(m, 12, 8)));
            // Text instead of the texture, which the step must refuse.
            var other = Drawn.Run(zoned, reference, Drawn.Image(m => Cv2.PutText(m, "GALMEZA", new(20, 90), HersheyFonts.HersheySimplex, 1.4, Scalar.White, 3)));

            Assert.True(whole.Judge(), whole.Details);
            Assert.True(inZone.Judge(), inZone.Details);
            // Point_0 is where the reference's top-left lands: (10, 6) for the whole image, and
            // (52, 38) in the zone, the zone corner (40, 30) plus the shift (12, 8).
            var corner = whole.Objects.Single(o => o.Name == "Point_0").BlobInfo.Center;
            Assert.InRange(corner.X, 8, 12);
            Assert.InRange(corner.Y, 4, 8);
            corner = inZone.Objects.Single(o => o.Name == "Point_0").BlobInfo.Center;
            Assert.InRange(corner.X, 50, 54);
            Assert.InRange(corner.Y, 36, 40);
            Assert.False(other.Judge(), other.Details);
        }

        [Fact]
        public void CenterLineUtilities_GivesTheLineHalfwayBetweenThePointersEdges()
        {
            // Two parallel edges, 20 px apart vertically.
            var edges = new List<VisionObject>
            {
                new("Edge_0", new LineInfo(new LineSegment2D(new Point(20, 40), new Point(180, 80)))),
                new("Edge_1", new LineInfo(new LineSegment2D(new Point(20, 60), new Point(180, 100))))
            };
            using var image = new Image<Bgr, byte>(200, 150);

            var centre = CenterLineUtilities.GetCenterLine(image, out var drawn, edges);

            // The centre line runs through the midpoints of the edges' ends: (20, 40) and (20, 60)
            // give (20, 50), and (180, 80) and (180, 100) give (180, 90).
            Assert.Equal(new Point(20, 50), centre.P1);
            Assert.Equal(new Point(180, 90), centre.P2);
            Assert.NotNull(drawn);
        }

        /// <summary>A 16 px wide pointer from (100, 75) to radius 60 at the angle (degrees, counter-clockwise on screen).</summary>
        private static void Pointer(Mat image, double angle)
            => Cv2.Line(image, new(100, 75), new((int)Math.Round(100 + 60 * Math.Cos(angle * Math.PI / 180)), (int)Math.Round(75 - 60 * Math.Sin(angle * Math.PI / 180))), Scalar.White, 16);

        /// <summary>
        /// The perpendicular distance from the point to the infinite line through P1 and P2: the
        /// cross product divided by the segment length.
        /// </summary>
        private static double DistanceToLine(Point point, LineInfo line)
        {
            double dx = line.P2.X - line.P1.X, dy = line.P2.Y - line.P1.Y;
            return Math.Abs(dx * (point.Y - line.P1.Y) - dy * (point.X - line.P1.X)) / Math.Sqrt(dx * dx + dy * dy);
        }
    }

    /// <summary>OCR reads the tessdata folder of the vision settings, which other tests replace: these tests put back the shipped ones.</summary>
    [Collection("Settings")]
    public class TextRecognitionTests
    {
        /// <summary>
        /// xUnit runs this before every test, replacing the settings with those read from the file
        /// beside the test binaries.
        /// </summary>
        public TextRecognitionTests()
            => SettingsManager.Instance.VisionSettings = JsonSerializer.Deserialize<VisionSettings>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, SettingsManager.VisionSettingsFile)));

        [Theory]
        [InlineData("GALMEZA 42", false)]
        [InlineData(@"^GALMEZA \d+$", true)]
        public void TextRecognition_ReadsTheDrawnText_AgainstTheExpectedTextOrRegex(string expected, bool useRegex)
        {
            // The expected text is compared literally, or as a regex when UseRegex is set.
            var step = Drawn.Step(ProcessType.TextRecognition, new[] { new RectangularRoiDefinition(new Rectangle(10, 40, 180, 70)) }, ("ExpectedText", expected), ("UseRegex", useRegex));
            var capture = Drawn.Image(m => Cv2.PutText(m, "GALMEZA 42", new(25, 85), HersheyFonts.HersheySimplex, 0.8, Scalar.Black, 2), background: 255);

            var result = Assert.IsType<ProcessStringResult>(Drawn.Run(step, null, capture));

            // The exact text is read back in both cases.
            Assert.Equal("GALMEZA 42", result.Value);
            Assert.True(result.Judge(), result.Details);
        }
    }
}
