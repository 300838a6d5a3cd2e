/*
 * Checks rules that hold across process types by running single steps through Drawn.Step and
 * Drawn.Run on drawn images. A step with no search zones is processed over the whole capture. A
 * pointer center line step needs an annulus zone. A template match over two zones yields one named
 * object per zone. A one-zone process given two zones fails with a fixed message. Each test builds
 * its step and capture, runs it, and checks the result type, the judgement and the Details text.
 */
using System.Drawing;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.DB;
using GALMEZA.Vision.DB.Interfaces;
using GALMEZA.Vision.Models.ProcessResults;
using OpenCvSharp;
using Xunit;

namespace GALMEZA.Vision.Tests
{
    /// <summary>The rules every processor runs by, and their error paths (in the Settings collection: see <see cref="ProcessorTests"/>).</summary>
    [Collection("Settings")]
    public class ProcessingRulesTests
    {
        [Fact]
        public void WithoutSearchZones_TheWholeCaptureIsProcessed_AndACountOutOfItsRangeFails()
        {
            // The zone list is empty and the range is 1 to 3; the four dots drawn below sit one
            // near each corner, so only a whole-image search sees all four, and 4 falls outside
            // the range.
            var step = Drawn.Step(ProcessType.ContourBlobCount, Array.Empty<IRoiDefinition>(), ("ExpectedMin", 1), ("ExpectedMax", 3));
            var capture = Drawn.Image(m => { foreach (var (x, y) in new[] { (8, 8), (192, 8), (8, 142), (192, 142) }) Cv2.Circle(m, new(x, y), 5, Scalar.White, -1); });

            // No reference is passed, since counting needs only the capture.
            var result = Assert.IsType<ProcessRangeResult<uint>>(Drawn.Run(step, null, capture));

            Assert.Equal(4u, result.Value);
            Assert.False(result.Judge());
            // The result image has the full drawn capture size, which shows that no crop to a zone
            // was made.
            Assert.Equal(new System.Drawing.Size(200, 150), result.Image.Size);
        }

        [Fact]
        public void PointerCenterLine_WithoutAnAnnulusZone_FailsWithTheMessage()
        {
            // Only a rectangle is given, so the step has no annulus to work in.
            var step = Drawn.Step(ProcessType.PointerCenterLine, new[] { new RectangularRoiDefinition(new Rectangle(20, 20, 100, 100)) });

            var result = Assert.IsType<ProcessLineResult>(Drawn.Run(step, null, Drawn.Image(_ => { })));

            Assert.False(result.Judge());
            Assert.Equal("Could not find any annulus ROI for the process.", result.Details);
        }

        [Fact]
        public void TemplateMatch_OnTwoZones_NamesAndJudgesEachZone()
        {
            // Each zone's inner rectangle (x 40..70 and 130..160, y 50..80) is the template area;
            // the marks centred at x=55 and x=145, y=65, fall inside them.
            var zones = new[] { 20, 110 }.Select(x => new DualRectangularRoiDefinition(new Rectangle(x, 20, 70, 110), new Rectangle(x + 20, 50, 30, 30))).ToList();
            static void Mark(Mat m, int x) { Cv2.Circle(m, new(x, 65), 10, Scalar.White, 3); Cv2.Line(m, new(x - 8, 57), new(x + 8, 73), Scalar.White, 2); }
            var image = Drawn.Image(m => { Mark(m, 55); Mark(m, 145); });

            // The same image serves as reference and capture, so both templates match in place.
            var both = Assert.IsType<MultipleProcessResult>(Drawn.Run(Drawn.Step(ProcessType.TemplateMatch, zones), image, image));
            // This capture keeps only the left mark, so the right zone has nothing to match.
            var leftOnly = Drawn.Run(Drawn.Step(ProcessType.TemplateMatch, zones), image, Drawn.Image(m => Mark(m, 55)));

            Assert.True(both.Judge(), both.Details);
            // The names are sorted before comparing, so the order in which zones report does not
            // matter.
            Assert.Equal(new[] { "Match_zone_0", "Match_zone_1" }, both.Objects.Select(o => o.Name).OrderBy(n => n));
            // Feeding the combined result to a result service gives one table row per zone object.
            var table = new Services.VisionResultService();
            table.Update(both);
            Assert.Equal(2, table.VObjDataView.Count);
            Assert.False(leftOnly.Judge());
        }

        [Fact]
        public void OneZoneProcess_GivenTwoZones_FailsWithItsMessage()
        {
            // Two side-by-side zones, x 5..95 and 100..190, each holding one of the lines drawn
            // below.
            var zones = new[] { 5, 100 }.Select(x => new RectangularRoiDefinition(new Rectangle(x, 5, 90, 140)));
            var capture = Drawn.Image(m => { Cv2.Line(m, new(20, 75), new(80, 75), Scalar.White, 3); Cv2.Line(m, new(120, 75), new(180, 75), Scalar.White, 3); });

            var result = Drawn.Run(Drawn.Step(ProcessType.LineCount, zones), null, capture);

            Assert.False(result.Judge());
            Assert.Equal("Text process only allows one process result.", result.Details);
        }
    }
}
