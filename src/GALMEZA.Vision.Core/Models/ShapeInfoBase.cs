/*
 * Base for shape results. Subclasses supply the centre, bounding box and offset, and on top of
 * these the base builds a settable Center and default zero area and rotation.
 */
using System.Drawing;
using GALMEZA.Vision.Models.Interfaces;

namespace GALMEZA.Vision.Core.Models
{
    /// <summary>
    /// Common part of the shape infos: index, moving the centre moves the shape.
    /// </summary>
    public abstract class ShapeInfoBase : IShapeInfo
    {
        public uint Index { get; set; }

        public Point Center
        {
            get => GetCenter();
            // Setting Center shifts by the difference: a centre at (5,5) set to (8,4) adds the
            // offset (3,-1).
            set
            {
                var center = GetCenter();
                AddOffset(new Point(value.X - center.X, value.Y - center.Y));
            }
        }

        public virtual double Area => 0;
        public virtual double Rotation => 0;

        protected abstract Point GetCenter();
        public abstract Rectangle ToEnclosingRectangle();
        public abstract void AddOffset(Point offset);
        public virtual void ApplyRound(int decimals) { }
        public virtual IShapeInfo Clone() => (IShapeInfo)MemberwiseClone();

        protected static Rectangle EnclosingRectangle(IEnumerable<Point> points)
        {
            var list = points.ToList();
            int left = list.Min(p => p.X), top = list.Min(p => p.Y);
            // Width and height are max minus min, so the extreme points lie on the edges. An empty
            // sequence throws in Min.
            return new Rectangle(left, top, list.Max(p => p.X) - left, list.Max(p => p.Y) - top);
        }
    }
}
