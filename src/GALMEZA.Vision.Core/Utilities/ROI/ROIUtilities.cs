/*
 * Turns stored search zones into ROI definitions and works with them. GetRoiDefinition builds a
 * ROI from a zone's shape and its coordinates sorted by position. GetRoiOffset gives the top-left
 * corner of a ROI's integer enclosing rectangle. DeleteOutOfBoundsZones removes from a step the
 * zones whose enclosing rectangle does not lie inside a box.
 */
using System.Drawing;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.DB;
using GALMEZA.Vision.DB.Interfaces;

namespace GALMEZA.Vision.Core.Utilities.ROI
{
    public static class ROIUtilities
    {
        /// <summary>The ROI that a search zone's shape and coordinates describe.</summary>
        public static IRoiDefinition GetRoiDefinition(SearchZone searchZone)
        {
            // Sorting by position matters because each shape reads its coordinates by index. A
            // dual rectangle reads its second rectangle from index 2, a point or an annulus reads
            // its centre from index 0, and an annulus reads two more values from X and Y of index
            // 1.
            var coordinates = searchZone.Coordinates.OrderBy(c => c.Position).ToList();
            // Rectangle and None are read the same way and keep their own shape type; any other
            // shape throws NotSupportedException.
            return searchZone.ShapeType switch
            {
                ShapeType.Rectangle or ShapeType.None => new RectangularRoiDefinition(RectangularRoiDefinition.FromCoordinates(coordinates, 0), searchZone.ShapeType),
                ShapeType.DualRectangle => new DualRectangularRoiDefinition(RectangularRoiDefinition.FromCoordinates(coordinates, 0), RectangularRoiDefinition.FromCoordinates(coordinates, 2)),
                ShapeType.Point => new PointRoiDefinition(new PointF((float)coordinates[0].X, (float)coordinates[0].Y)),
                ShapeType.Annulus => new AnnulusRoiDefinition(new PointF((float)coordinates[0].X, (float)coordinates[0].Y), (float)coordinates[1].X, (float)coordinates[1].Y),
                _ => throw new NotSupportedException($"Search zone shape '{searchZone.ShapeType}' is not supported.")
            };
        }

        public static Point GetRoiOffset(IRoiDefinition roi) => roi.ToIntegerEnclosingRectangle().Location;

        /// <summary>Removes from the step the search zones that do not fall inside the box, and returns them.</summary>
        public static IEnumerable<SearchZone> DeleteOutOfBoundsZones(Vstep vstep, BoundingBox limitBox)
        {
            // The zones are collected into a list first, because removing them from SearchZones
            // while its Where query was still being enumerated would break that enumeration.
            var outOfBounds = vstep.SearchZones.Where(z => !limitBox.Contains(GetRoiDefinition(z).ToIntegerEnclosingRectangle())).ToList();
            foreach (var zone in outOfBounds)
                vstep.SearchZones.Remove(zone);
            return outOfBounds;
        }
    }
}
