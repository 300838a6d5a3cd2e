/*
 * A rectangle ROI stored as two coordinates, top-left and bottom-right, at consecutive positions.
 * The static helpers write and read that pair, so other ROIs can embed a rectangle at any starting
 * position.
 */
using System.Drawing;
using GALMEZA.Vision.DB;
using GALMEZA.Vision.DB.Interfaces;

namespace GALMEZA.Vision.Core.Models
{
    /// <summary>
    /// A rectangular ROI, stored as its top-left and bottom-right corners.
    /// </summary>
    public class RectangularRoiDefinition : IRoiDefinition, IRotatableRoi
    {
        public Rectangle Rectangle { get; }
        public ShapeType RoiType { get; }

        public RectangularRoiDefinition(Rectangle rectangle, ShapeType roiType = ShapeType.Rectangle)
        {
            Rectangle = rectangle;
            RoiType = roiType;
        }

        public Rectangle ToIntegerEnclosingRectangle() => Rectangle;

        public IEnumerable<Coordinate> ToDbCoordinates() => ToCoordinates(Rectangle, 0);

        /// <summary>
        /// Right and Bottom are X+Width and Y+Height, so (10,20,30,40) writes (10,20) at
        /// firstPosition and (40,60) at the next position.
        /// </summary>
        internal static IEnumerable<Coordinate> ToCoordinates(Rectangle rectangle, int firstPosition)
        {
            yield return new Coordinate { Position = firstPosition, X = rectangle.Left, Y = rectangle.Top };
            yield return new Coordinate { Position = firstPosition + 1, X = rectangle.Right, Y = rectangle.Bottom };
        }

        internal static Rectangle FromCoordinates(IList<Coordinate> coordinates, int firstPosition)
        {
            var (topLeft, bottomRight) = (coordinates[firstPosition], coordinates[firstPosition + 1]);
            // Reads the coordinates by list index, not by their Position field, and the casts
            // truncate the doubles toward zero.
            return Rectangle.FromLTRB((int)topLeft.X, (int)topLeft.Y, (int)bottomRight.X, (int)bottomRight.Y);
        }
    }
}
