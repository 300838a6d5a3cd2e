using System.Drawing;

namespace GALMEZA.Vision.Core.Models
{
    /// <summary>
    /// An area of an image (e.g. the whole image), which ROIs must fall inside.
    /// </summary>
    public class BoundingBox
    {
        public Rectangle Rectangle { get; }
        public double Rotation { get; }

        public BoundingBox(Rectangle rectangle, double rotation)
        {
            Rectangle = rectangle;
            Rotation = rotation;
        }

        public BoundingBox GetIntersectionBox(BoundingBox other)
            => new(Rectangle.Intersect(Rectangle, other.Rectangle), Rotation);

        public bool Contains(Rectangle rectangle) => Rectangle.Contains(rectangle);
    }
}
