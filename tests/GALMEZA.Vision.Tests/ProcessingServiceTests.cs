/*
 * Exercises ProcessingServiceBase through a small subclass that exposes its protected run methods
 * and records the last bitmap it is given. Each test builds a process with a fiducial step and a
 * logo template-match step over a drawn Scene using Inspection, registers it in a fresh data
 * folder, and runs the logo step through Params. The reporting runs (Run, RunAsync) update the
 * ResultService counts and details. The judging runs (Judge, JudgeAsync) only return the verdict,
 * and the tests check that the result state stays untouched. Other tests cover unloadable
 * captures, learning mode, zones outside the image, a missing reference, and merging undistorted
 * camera images side by side.
 */
using System.Drawing;
using Emgu.CV;
using Emgu.CV.Structure;
using GALMEZA.Vision.Camera;
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.DB;
using GALMEZA.Vision.Enums;
using GALMEZA.Vision.Managers;
using GALMEZA.Vision.Models;
using GALMEZA.Vision.Services;
using OpenCvSharp;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Xunit;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace GALMEZA.Vision.Tests
{
    /// <summary>
    /// Shares the Settings collection, so xUnit does not run these tests in parallel with the other
    /// classes in that collection.
    /// </summary>
    [Collection("Settings")]
    public class ProcessingServiceTests
    {
        /// <summary>A host's processing service, as the library expects one: it runs steps and keeps what it is given.</summary>
        private class Service : ProcessingServiceBase
        {
            /// <summary>
            /// Each Service gets its own object manager and result service, so counts and results
            /// from one instance never reach another.
            /// </summary>
            public Service(PathManagerService paths) : base(paths, new VisionObjectManager(), new VisionResultService(), null, 1) { }
            public override double? LastResultTime { get; protected set; }
            public override IProcessResult LastProcessResult { get; protected set; }
            public Bitmap LastBitmap { get; private set; }
            /// <summary>
            /// These wrappers make the protected base runs callable: Run and RunAsync report their
            /// results, while Judge and JudgeAsync return only the verdict.
            /// </summary>
            public void Run(VisionProcessingParams run) => RunStepBase(run);
            public Task RunAsync(VisionProcessingParams run) => RunStepBaseAsync(run);
            public bool? Judge(VisionProcessingParams run) => RunNonReportableStepBase(run);
            public Task<bool?> JudgeAsync(VisionProcessingParams run) => RunNonReportableStepBaseAsync(run);

            /// <summary>
            /// Keeps the bitmap before handing the result to the base, so the learning test can
            /// inspect the image even when no process result is stored.
            /// </summary>
            protected override void UpdateResultInfo(ProcessingResult result, bool createResults = true)
            {
                LastBitmap = result.Bitmap;
                base.UpdateResultInfo(result, createResults);
            }
        }

        /// <summary>A dark 240x180 scene: a fiducial mark (two bars) and, if asked, a logo (a ring with a cross); turned (clockwise) and shifted.</summary>
        private static Bitmap Scene(float angle = 0, Point shift = default, bool logo = true)
        {
            var bitmap = new Bitmap(240, 180);
            using var graphics = Graphics.FromImage(bitmap);
            // The background is dark grey rather than black.
            graphics.Clear(Color.FromArgb(30, 30, 30));
            // Turns the drawing about the image centre (120, 90) and then moves it by shift:
            // translate to the centre plus shift, rotate, translate back. With angle 0 and shift
            // (18, 12), every shape simply moves 18 px right and 12 px down.
            graphics.TranslateTransform(120 + shift.X, 90 + shift.Y);
            graphics.RotateTransform(angle);
            graphics.TranslateTransform(-120, -90);
            // The two 50x10 bars, at x 30..80 and y 30..40 and 50..60, lie inside the fiducial
            // step's inner rectangle (x 20..90, y 20..70).
            graphics.FillRectangle(Brushes.White, 30, 30, 50, 10);
            graphics.FillRectangle(Brushes.White, 30, 50, 50, 10);
            if (logo)
            {
                // The ring spans about x 155..195 and y 112..148, and the cross is centred at
                // (175, 130); all of it sits in the logo's template rectangle (x 150..200, y
                // 110..150).
                graphics.DrawEllipse(new Pen(Color.Orange, 5), 155, 112, 40, 36);
                graphics.FillRectangle(Brushes.SkyBlue, 172, 115, 6, 30);
                graphics.FillRectangle(Brushes.SkyBlue, 160, 127, 30, 6);
            }
            return bitmap;
        }

        /// <summary>A template-match process with a fiducial step, its reference and capture saved in a fresh data folder; returns the logo step.</summary>
        private static Vstep Inspection(PathManagerService paths, Bitmap capture, Bitmap reference = null, params Preprocess[] preprocesses)
        {
            // The fiducial zone covers the top-left, where the bars are; it has angle compensation
            // on and a Percentage setting of 60.
            var fiducial = Drawn.Step(ProcessType.FiducialIdentification, new[] { new DualRectangularRoiDefinition(new Rectangle(5, 5, 110, 90), new Rectangle(20, 20, 70, 50)) },
                ("CompensateAngle", true), ("Percentage", 60));
            var logo = Drawn.Step(ProcessType.TemplateMatch, new[] { new DualRectangularRoiDefinition(new Rectangle(135, 95, 90, 70), new Rectangle(150, 110, 50, 40)) });
            // The reference defaults to an upright, unshifted Scene with its logo, and the process
            // method is taken from the logo step's own process.
            var process = new Vprocess { Name = "Cover", ProcessMethod = logo.Process.ProcessMethod, ReferenceBitmap = reference ?? Scene(), Preprocesses = preprocesses.ToList() };
            // The capture goes in slot 1, the same index that Params passes and that the tests use
            // with GetImagePath.
            process.CaptureBitmaps[1] = capture;
            // Gives the steps ids 1 and 2 and the shared process, and flags only the fiducial
            // step, which GetFiducialStep later returns.
            foreach (var (step, id) in new[] { (fiducial, 1), (logo, 2) })
            {
                (step.Id, step.Process, step.IsFiducial) = (id, process, step == fiducial);
                process.Vsteps.Add(step);
            }
            // Registering places the reference and capture at the paths GetImagePath returns; some
            // tests then overwrite or delete those files.
            paths.Manager.RegisterNode(process);
            return logo;
        }

        private static VisionProcessingParams Params(Vstep step, ProcessingServiceRunMode mode = ProcessingServiceRunMode.Run)
            => new(step, ProcessImageType.Capture, 1, mode, true);

        [Fact]
        public async Task RunStepBase_FindsTheTemplateThroughTheFiducialCorrection_AndReportsEachRun()
        {
            var paths = VisionData.NewPathService();
            var service = new Service(paths);
            // The capture is turned 6 degrees and moved (18, 12), so the logo can only be found
            // once the fiducial step measures and undoes that motion.
            var step = Inspection(paths, Scene(6, new Point(18, 12)));

            service.Run(Params(step));
            Assert.True(service.ResultService.Passed, service.ResultService.RunDetails);
            Assert.StartsWith("Yield result:", service.ResultService.RunDetails);
            Assert.Equal("Match_zone", service.ResultService.VObjDataView[0]["Name"]);
            // View values are strings; 175 is the cross centre in the unmoved reference, so the
            // test expects the centre reported in the reference's frame.
            Assert.Equal("175", service.ResultService.VObjDataView[0]["Center X"]);
            Assert.NotNull(service.LastResultTime);
            var details = service.ResultService.RunDetails;

            await service.RunAsync(Params(step));
            // A second identical run adds a pass and leaves the details text unchanged.
            Assert.Equal((2, 0, details), (service.ResultService.PassedCount, service.ResultService.FailedCount, service.ResultService.RunDetails));

            // Same motion but no logo: the fiducial still aligns, the template fails, and the
            // failure count reaches 1 while passes stay at 2.
            service.Run(Params(Inspection(paths, Scene(6, new Point(18, 12), logo: false))));
            Assert.False(service.ResultService.Passed);
            Assert.Equal((2, 1), (service.ResultService.PassedCount, service.ResultService.FailedCount));
        }

        [Fact]
        public async Task RunStepBase_AfterACaptureThatDoesNotLoad_RunsAgain()
        {
            var paths = VisionData.NewPathService();
            var service = new Service(paths);
            var broken = Inspection(paths, Scene());
            // Overwrites the saved capture with text, so loading it fails.
            File.WriteAllText(paths.Manager.GetImagePath(broken.Process, ProcessImageType.Capture, false, 1), "not an image");
            Assert.Throws<ArgumentException>(() => service.Run(Params(broken)));

            // Runs on a worker thread with a 15-second limit: if the failed run left the service
            // stuck, WhenAny would return the delay and the assertion would fail instead of the
            // test hanging.
            var good = Task.Run(() => service.Run(Params(Inspection(paths, Scene()))));
            Assert.Same(good, await Task.WhenAny(good, Task.Delay(TimeSpan.FromSeconds(15))));
            Assert.True(service.ResultService.Passed, service.ResultService.RunDetails);
        }

        [Fact]
        public void FiducialCorrection_IsWhatFindsTheShiftedPart()
        {
            var paths = VisionData.NewPathService();
            // A shift of (30, 22) moves the logo well away from its template rectangle.
            var step = Inspection(paths, Scene(0, new Point(30, 22)));
            Assert.True(new Service(paths).Judge(Params(step)));

            // Turning off the fiducial's only zone removes the correction, and without it the logo
            // is not found.
            step.Process.GetFiducialStep().SearchZones.Single().IsEnabled = false;
            Assert.False(new Service(paths).Judge(Params(step)));
        }

        [Fact]
        public async Task RunNonReportableStepBase_ReturnsTheJudgement_WithoutTouchingTheResultState()
        {
            var paths = VisionData.NewPathService();
            var service = new Service(paths);

            Assert.True(service.Judge(Params(Inspection(paths, Scene(0, new Point(10, 5))))));
            Assert.False(await service.JudgeAsync(Params(Inspection(paths, Scene(logo: false)))));
            // Neither judging run touched the pass state, the counts or the last result.
            Assert.Null(service.ResultService.Passed);
            Assert.Equal((0, 0), (service.ResultService.PassedCount, service.ResultService.FailedCount));
            Assert.Null(service.LastProcessResult);

            var broken = Inspection(paths, Scene());
            // Corrupts the capture again so that both judging calls below hit a load error.
            File.WriteAllText(paths.Manager.GetImagePath(broken.Process, ProcessImageType.Capture, false, 1), "not an image");
            var errors = new LogEvents();
            // Sends the global Serilog logger into the list, so the test can count the logged
            // errors; the finally block resets it so other tests do not write here.
            Log.Logger = new LoggerConfiguration().WriteTo.Sink(errors).CreateLogger();
            try
            {
                // Unlike Run, the judging calls return false on a load failure instead of
                // throwing.
                Assert.False(await service.JudgeAsync(Params(broken)));
                Assert.False(service.Judge(Params(broken)));
            }
            finally
            {
                Log.Logger = Serilog.Core.Logger.None;
            }
            // Exactly two events, one per judging call, each carrying the ArgumentException.
            Assert.All(errors, e => Assert.IsType<ArgumentException>(e.Exception));
            Assert.Equal(2, errors.Count);
        }

        private class LogEvents : List<LogEvent>, ILogEventSink
        {
            public void Emit(LogEvent logEvent) => Add(logEvent);
        }

        [Fact]
        public void Learning_ReturnsThePreprocessedImageOnly()
        {
            var paths = VisionData.NewPathService();
            var service = new Service(paths);
            // An enabled grayscale preprocess, attached to the process built below.
            var gray = PreprocessVisionDbCatalog.GeneratePreprocess(PreprocessType.ToGrayscale, true, null);

            service.Run(Params(Inspection(paths, Scene(), null, gray), ProcessingServiceRunMode.Learning));

            // (170, 130) lies on the sky-blue horizontal bar of the cross; after grayscale, R, G
            // and B must be equal and bright.
            var pixel = service.LastBitmap.GetPixel(170, 130);
            Assert.Equal(new Size(240, 180), service.LastBitmap.Size);
            Assert.True(pixel.R == pixel.G && pixel.G == pixel.B && pixel.R > 100, pixel.ToString());
            // Learning mode yields only the image, so no process result is stored.
            Assert.Null(service.LastProcessResult);

            gray.IsEnabled = false;
            // This process is built with no preprocess, so the image keeps its colours; (174, 120)
            // lies on the vertical bar (x 172..178, y 115..145).
            service.Run(Params(Inspection(paths, Scene()), ProcessingServiceRunMode.Learning));
            Assert.Equal(Color.SkyBlue.ToArgb(), service.LastBitmap.GetPixel(174, 120).ToArgb());
        }

        [Fact]
        public void RunStepBase_DropsAZoneOutsideTheImage()
        {
            var paths = VisionData.NewPathService();
            var step = Inspection(paths, Scene());
            // A second zone at position 1 whose outer rectangle (x 200..290, y 150..220) runs past
            // the 240x180 image; ToDbCoordinates turns the shape into stored coordinates.
            step.SearchZones.Add(new SearchZone { Position = 1, ShapeType = ShapeType.DualRectangle,
                Coordinates = new DualRectangularRoiDefinition(new Rectangle(200, 150, 90, 70), new Rectangle(210, 160, 20, 20)).ToDbCoordinates().ToList() });

            new Service(paths).Run(Params(step));

            // After the run only the original zone at position 0 remains, so the step's own zone
            // list was changed.
            Assert.Equal(new[] { 0 }, step.SearchZones.Select(z => z.Position));
        }

        [Fact]
        public void FiducialRun_NeedsTheReference_AndAStep()
        {
            var paths = VisionData.NewPathService();
            var service = new Service(paths);
            var step = Inspection(paths, Scene());
            // Deletes the saved reference that the fiducial step needs.
            File.Delete(paths.Manager.GetImagePath(step.Process, ProcessImageType.Reference, false));

            // Run throws with this message, while Judge returns false for the same step and also
            // for a null step.
            var error = Assert.Throws<InvalidOperationException>(() => service.Run(Params(step)));
            Assert.Equal("Cannot run fiducial step, reference image is missing.", error.Message);
            Assert.False(service.Judge(Params(step)));
            Assert.False(service.Judge(Params(null)));
        }

        [Fact]
        public void UndistortAndMerge_StraightensACalibratedCamera_AndPutsCamerasSideBySideInOrder()
        {
            // Focal length 200 and centre (120, 90) for a 480x360 calibration; the negative first
            // distortion coefficient gives barrel distortion.
            var calibration = new CameraCalibration { CameraMatrix = new double[] { 200, 0, 120, 0, 200, 90, 0, 0, 1 }, DistortionCoefficients = new[] { -0.3, 0.05, 0, 0, 0 }, ImageSize = new Size(480, 360) };
            var distorted = BarrelGrid(calibration);
            var plain = Scene();
            // Positions 1 and 0 are given in reverse; the merge puts position 0 (the plain scene)
            // on the left, as the pixel check at (175, 120) shows.
            var inputs = new List<CameraMergeInput> { new(new DB.Camera { Position = 1, Calibration = calibration }, distorted), new(new DB.Camera { Position = 0 }, plain) };

            var merged = ProcessingServiceBase.UndistortAndMerge(inputs);

            // Two 240x180 images side by side give 480x180.
            Assert.Equal(new Size(480, 180), merged.Size);
            Assert.Equal(plain.GetPixel(175, 120), merged.GetPixel(175, 120));
            // Grid lines in the distorted image wander more than 6 px across the rows, while in
            // the merged right half (starting at x=240) they stay within 3 px.
            Assert.True(LineSpread(distorted, 0) > 6);
            Assert.True(LineSpread(merged, 240) < 3);
            Assert.Null(ProcessingServiceBase.UndistortAndMerge(new List<CameraMergeInput>()));
            // A camera-less 200x150 image beside the calibrated 240x180 one is expected to give
            // 440x180: the widths add and the height is the larger one.
            Assert.Equal(new Size(440, 180), ProcessingServiceBase.UndistortAndMerge(new() { inputs[0], new(null, new Bitmap(200, 150)) }).Size);
        }

        /// <summary>A grid of vertical lines every 40 px, seen through the lens of the calibration (at half its calibrated size).</summary>
        private static Bitmap BarrelGrid(CameraCalibration calibration)
        {
            var m = calibration.CameraMatrix;
            // fx, fy, cx and cy are halved because the grid is drawn at 240x180, half the
            // calibrated 480x360.
            using var camera = Mat.FromArray(new double[,] { { m[0] / 2, 0, m[2] / 2 }, { 0, m[4] / 2, m[5] / 2 }, { 0, 0, 1 } });
            using var distortion = Mat.FromArray(calibration.DistortionCoefficients);
            // Every pixel coordinate, row by row, as a distorted-image point.
            var pixels = Enumerable.Range(0, 180).SelectMany(y => Enumerable.Range(0, 240).Select(x => new Point2f(x, y))).ToArray();
            using var distorted = Mat.FromArray(pixels);
            using var straight = new Mat();
            // With the camera matrix as the new projection, each distorted pixel maps to its
            // position in the straightened image, in pixels.
            Cv2.UndistortPoints(distorted, straight, camera, distortion, null, camera);
            using var image = new Image<Gray, byte>(240, 180);
            for (var i = 0; i < pixels.Length; i++)
            {
                var x = straight.At<Point2f>(i).X;
                // Lights a pixel when its straightened x lies within 1.5 px of a multiple of 40,
                // so the straight lines x = 0, 40, 80 … appear curved; for example, x = 81 gives
                // round(81/40)·40 = 80, a difference of 1, so the pixel is lit.
                if (Math.Abs(x - Math.Round(x / 40) * 40) < 1.5)
                    image.Mat.Set((int)pixels[i].Y, (int)pixels[i].X, (byte)255);
            }
            return image.ToBitmap();
        }

        /// <summary>How far the grid line nearest x=40 (from the given left edge) wanders across the rows.</summary>
        private static int LineSpread(Bitmap bitmap, int left)
        {
            // For rows 10..169, finds the first bright pixel in the 40 px window from left+20 to
            // left+59 (or -1, and that row is dropped); the spread is the largest minus the
            // smallest x found.
            var xs = Enumerable.Range(10, 160).Select(y => Enumerable.Range(left + 20, 40).FirstOrDefault(x => bitmap.GetPixel(x, y).R > 128, -1)).Where(x => x >= 0).ToList();
            return xs.Max() - xs.Min();
        }
    }
}
