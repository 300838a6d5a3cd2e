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
            var step = Drawn.Step(ProcessType.ContourBlobCount, Array.Empty<IRoiDefinition>(), ("ExpectedMin", 1), ("ExpectedMax", 3));
            var capture = Drawn.Image(m => { foreach (var (x, y) in new[] { (8, 8), (192, 8), (8, 142), (192, 142) }) Cv2.Circle(m, new(x, y), 5, Scalar.White, -1); });

            var result = Assert.IsType<ProcessRangeResult<uint>>(Drawn.Run(step, null, capture));

            Assert.Equal(4u, result.Value);
            Assert.False(result.Judge());
            Assert.Equal(new System.Drawing.Size(200, 150), result.Image.Size);
        }

        [Fact]
        public void PointerCenterLine_WithoutAnAnnulusZone_FailsWithTheMessage()
        {
            var step = Drawn.Step(ProcessType.PointerCenterLine, new[] { new RectangularRoiDefinition(new Rectangle(20, 20, 100, 100)) });

            var result = Assert.IsType<ProcessLineResult>(Drawn.Run(step, null, Drawn.Image(_ => { })));

            Assert.False(result.Judge());
            Assert.Equal("Could not find any annulus ROI for the process.", result.Details);
        }

        [Fact]
        public void ObjectsOfTheSameName_AreRefused()
        {
            var zones = new[] { 20, 110 }.Select(x => new DualRectangularRoiDefinition(new Rectangle(x, 20, 70, 110), new Rectangle(x + 20, 50, 30, 30)));
            var image = Drawn.Image(m => { Cv2.Circle(m, new(55, 65), 10, Scalar.White, 3); Cv2.Circle(m, new(145, 65), 10, Scalar.White, 3); });

            var error = Assert.Throws<InvalidOperationException>(() => Drawn.Run(Drawn.Step(ProcessType.TemplateMatch, zones), image, image));

            Assert.Contains("More than one object has the name 'Match_zone'", error.Message);
        }
    }
}
