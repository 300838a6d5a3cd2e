/*
 * Checks region-of-interest definitions: they must survive storage as search-zone coordinates,
 * out-of-bounds zones must be pruned from a step, and masking must keep only a region's shape.
 * Zone converts any definition into the stored form. ROIUtilities.GetRoiDefinition then rebuilds a
 * definition from it, and the rebuilt one is compared with the original by type, enclosing
 * rectangle and coordinates.
 */
using System.Drawing;
using Emgu.CV.Structure;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.Core.Utilities.ROI;
using GALMEZA.Vision.DB;
using GALMEZA.Vision.DB.Interfaces;
using GALMEZA.Vision.ImageProcessing;
using OpenCvSharp;
using Xunit;

namespace GALMEZA.Vision.Tests
{
    public class RoiTests
    {
        /// <summary>
        /// Copies the definition's type and database coordinates into a SearchZone, which is the
        /// form the round trip reads back.
        /// </summary>
        private static SearchZone Zone(IRoiDefinition roi) => new() { ShapeType = roi.RoiType, Coordinates = roi.ToDbCoordinates().ToList() };

        [Fact]
        public void RoiDefinitions_RoundTripThroughSearchZoneCoordinates()
        {
            // One definition of each kind, including a rectangle whose shape type is None and an
            // annulus, so that each one is rebuilt from coordinates alone.
            IRoiDefinition[] rois =
            {
                new RectangularRoiDefinition(new Rectangle(1, 2, 30, 40)),
                new RectangularRoiDefinition(new Rectangle(5, 6, 7, 8), ShapeType.None),
                new DualRectangularRoiDefinition(new Rectangle(0, 0, 50, 50), new Rectangle(10, 20, 5, 6)),
                new PointRoiDefinition(new PointF(12, 34)),
                new AnnulusRoiDefinition(new PointF(50, 40), 10, 20)
            };

            foreach (var roi in rois)
            {
                var back = ROIUtilities.GetRoiDefinition(Zone(roi));
                Assert.Equal((roi.RoiType, roi.ToIntegerEnclosingRectangle()), (back.RoiType, back.ToIntegerEnclosingRectangle()));
                Assert.Equal(roi.ToDbCoordinates().Select(c => (c.X, c.Y)), back.ToDbCoordinates().Select(c => (c.X, c.Y)));
            }
            // The enclosing rectangle only covers the outer zone, so the inner rectangle of the
            // dual definition is checked separately after its round trip.
            var dual = (IDualRoiDefinition)ROIUtilities.GetRoiDefinition(Zone(rois[2]));
            Assert.Equal(new Rectangle(10, 20, 5, 6), dual.GetInternalSearchZone().ToIntegerEnclosingRectangle());
        }

        [Fact]
        public void DeleteOutOfBoundsZones_RemovesAndReturnsTheZonesNotInsideTheBox()
        {
            var inside = Zone(new RectangularRoiDefinition(new Rectangle(0, 0, 10, 10)));
            // This zone spans x 95 to 105, which crosses the 100-wide box, so it counts as out of
            // bounds.
            var across = Zone(new RectangularRoiDefinition(new Rectangle(95, 0, 10, 10)));
            var step = new Vstep { SearchZones = { inside, across } };
            // Intersecting 100 by 50 with 200 by 200, both at the origin, leaves the 100 by 50
            // box.
            var box = new BoundingBox(new Rectangle(0, 0, 100, 50), 0).GetIntersectionBox(new BoundingBox(new Rectangle(0, 0, 200, 200), 0));

            // Zones that do not fit are returned and removed from the step, and zones that fit
            // stay in it.
            Assert.Equal(new[] { across }, ROIUtilities.DeleteOutOfBoundsZones(step, box));
            Assert.Equal(new[] { inside }, step.SearchZones);
        }

        [Fact]
        public void MaskByRoi_KeepsOnlyTheRoisShape()
        {
            // Centre (20, 20) with radii 5 and 15 gives an enclosing box of 5 to 35 on each axis,
            // so the cropped result is 30 by 30.
            var ring = new AnnulusRoiDefinition(new PointF(20, 20), 5, 15);
            var step = Drawn.Step(ProcessType.PointerCenterLine, new[] { ring });
            using var model = new ProcessModel(step, new ProcessBitmapSet(null, Drawn.Image(_ => { }, background: 200)), DataOutsideRoiCondition.MaskByRoi,
                new ExplicitProcessParameters(true, System.Drawing.Point.Empty, 0, ProcessImageType.Capture));

            var result = ImagePreProcessing.PreProcessImage<Bgr, byte>(model);

            Assert.Equal(new System.Drawing.Size(30, 30), result.Size);
            // Pixel (5, 15) of the crop lies 10 from the centre, within the ring, so it keeps the
            // background value 200. The crop centre (15, 15) lies inside the inner radius, and
            // corner (0, 0) lies about 21 from the centre, beyond the outer radius; both are
            // masked to 0.
            Assert.Equal(200, result.Mat.At<Vec3b>(5, 15).Item0);
            Assert.Equal(0, result.Mat.At<Vec3b>(15, 15).Item0);
            Assert.Equal(0, result.Mat.At<Vec3b>(0, 0).Item0);
        }
    }
}
