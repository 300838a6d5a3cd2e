/*
 * Checks three things: the manager that stores vision objects and results per step id, the
 * ordering and re-indexing of blobs by sweep mode, and the pointer misalignment angle. Box builds
 * 10 by 10 squares with area 100 + x + 2y, so positions and areas are all distinct.
 * RearrangeVisionObjs renames and re-indexes the objects it orders. The tests therefore record the
 * original names in a dictionary keyed by object before the call, and use it to read the resulting
 * order afterwards.
 */
using System.Drawing;
using Emgu.CV.Structure;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.ImageProcessing.Helpers;
using GALMEZA.Vision.Managers;
using GALMEZA.Vision.Models;
using GALMEZA.Vision.Models.ProcessResults;
using GALMEZA.Vision.Utilities;
using Xunit;

namespace GALMEZA.Vision.Tests
{
    public class VisionObjectTests
    {
        private static VisionObject Box(string name, int x, int y)
            => new(name, new RectangleInfo(new[] { new Point(x, y), new Point(x + 10, y), new Point(x + 10, y + 10), new Point(x, y + 10) }, 0, 100 + x + 2 * y));

        [Fact]
        public void VisionObjectManager_KeepsAndReturnsAStepsObjectsById()
        {
            var manager = new VisionObjectManager();
            var updated = new List<int>();
            manager.EvUpdated += updated.Add;

            // A second add for id 7 replaces the first list instead of appending to it. Id 8 is
            // added from a range result whose value 5 lies outside 0 to 1, so its registered
            // result is false.
            manager.AddOrReplace(7u, new[] { Box("a", 0, 0) });
            manager.AddOrReplace(7u, new[] { Box("b", 0, 0), Box("c", 20, 0) });
            manager.AddOrReplace(8, new ProcessRangeResult<int>(0, 1, 5) { Objects = { Box("d", 0, 0) } });

            Assert.Equal(new[] { "b", "c" }, manager.GetValue(7).Select(o => o.Name));
            Assert.False(manager.GetRegisteredResult(8));
            Assert.Null(manager.GetValue(9));
            // EvUpdated fires once per add with that id, which gives 7, 7, 8; an unknown id
            // returns null, and removing a stored id returns true.
            Assert.Equal(new[] { 7, 7, 8 }, updated);
            Assert.True(manager.Remove(7));
            Assert.Null(manager.GetValue(7));
        }

        /// <summary>
        /// The squares sit at the corners of a 2 by 2 grid. Top-to-bottom and bottom-to-top take
        /// rows left to right, left-to-right takes columns top down, and right-to-left starts at D
        /// and ends at A. ByArea follows the areas 100, 150, 200 and 250.
        /// </summary>
        [Theory]
        [InlineData(BlobCountSweepMode.TopToBottom, "A,B,C,D")]
        [InlineData(BlobCountSweepMode.BottomToTop, "C,D,A,B")]
        [InlineData(BlobCountSweepMode.LeftToRigth, "A,C,B,D")]
        [InlineData(BlobCountSweepMode.RightToLeft, "D,B,C,A")]
        [InlineData(BlobCountSweepMode.ByArea, "A,B,C,D")]
        public void RearrangeVisionObjs_IndexesBlobsInSweepOrder(BlobCountSweepMode mode, string expected)
        {
            // The input is listed in reverse, so the order cannot come from the input order.
            var objects = new List<VisionObject> { Box("D", 50, 50), Box("C", 0, 50), Box("B", 50, 0), Box("A", 0, 0) };
            var names = objects.ToDictionary(o => o, o => o.Name);

            var ordered = VisionObjectUtilities.RearrangeVisionObjs(objects, mode);

            Assert.Equal(expected, string.Join(",", ordered.Select(o => names[o])));
            // Whatever the mode, indexes are renumbered 0 to 3 in the new order, and the first
            // object is renamed Blob_0.
            Assert.Equal(new uint[] { 0, 1, 2, 3 }, ordered.Select(o => o.BlobInfo.Index));
            Assert.Equal("Blob_0", ordered[0].Name);
        }

        [Fact]
        public void RearrangeVisionObjs_FromAReferencePoint_FollowsTheNearestBlob()
        {
            var objects = new List<VisionObject> { Box("A", 0, 0), Box("B", 50, 0), Box("C", 0, 50), Box("D", 50, 50) };
            var names = objects.ToDictionary(o => o, o => o.Name);

            // The centres are A (5, 5), B (55, 5), C (5, 55) and D (55, 55). D is nearest to (60,
            // 60). B and C both lie 50 from D, and the expected order takes B. From B, A is 50
            // away and C about 71, so the order ends A, then C.
            var ordered = VisionObjectUtilities.RearrangeVisionObjs(objects, BlobCountSweepMode.LocationReference, new Point(60, 60));

            Assert.Equal("D,B,A,C", string.Join(",", ordered.Select(o => names[o])));
        }

        [Fact]
        public void MisalignmentAngleCalculator_MeasuresThePointerAgainstTheChapletLine()
        {
            // The pointer runs from (187, 150) to (100, 100); its slope of 50 over 87 is about 30
            // degrees from horizontal. The crossing line is the vertical x = 100.
            var pointer = new LineSegment2D(new Point(100 + 87, 100 + 50), new Point(100, 100));
            var crossing = new LineSegment2D(new Point(100, 0), new Point(100, 200));

            var results = new MisalignmentAngleCalculator(pointer, crossing, new Point(300, 100)).Compute();

            Assert.Equal(new Point(100, 100), results.LinesIntersection);
            // The intersection (100, 100) and the reference point (300, 100) set a horizontal zero
            // line. The angle is compared to 0 decimal places, and the pointer line's length of
            // 200 equals the zero line's length.
            Assert.Equal(30, results.AngleDifference, 0);
            Assert.Equal(new Point(300, 100), results.ZeroDegreesLine.P2);
            Assert.Equal(200, results.ActualPointerLine.Length, 0);
        }
    }
}
