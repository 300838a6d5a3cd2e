/*
 * A single point treated as a shape. Its centre is the point itself, its bounding box has zero
 * size, and an offset moves the point.
 */
using System.Drawing;

namespace GALMEZA.Vision.Core.Models
{
    public class PointInfo : ShapeInfoBase
    {
        private Point _point;

        public PointInfo(Point point)
        {
            _point = point;
        }

        protected override Point GetCenter() => _point;

        public override Rectangle ToEnclosingRectangle() => new(_point, Size.Empty);

        public override void AddOffset(Point offset) => _point = new Point(_point.X + offset.X, _point.Y + offset.Y);
    }
}
