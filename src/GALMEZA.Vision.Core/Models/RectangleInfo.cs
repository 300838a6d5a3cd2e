/*
 * A rotated rectangle kept as a vertex list with a rotation and area that are stored, not derived
 * from the vertices. Moving it shifts every vertex.
 */
using System.Drawing;
using GALMEZA.Vision.Models.Interfaces;

namespace GALMEZA.Vision.Core.Models
{
    /// <summary>
    /// A rotated rectangle given by its four vertices.
    /// </summary>
    public class RectangleInfo : ShapeInfoBase
    {
        private double _rotation;
        private double _area;

        public List<Point> Vertices { get; private set; }

        public RectangleInfo(IEnumerable<Point> vertices, double rotation, double area)
        {
            Vertices = vertices.ToList();
            _rotation = rotation;
            _area = area;
        }

        public override double Rotation => _rotation;
        public override double Area => _area;

        /// <summary>
        /// The centre is the rounded mean of the vertices: (0,0), (4,0), (4,3), (0,3) give (2,
        /// 1.5), which rounds to (2,2).
        /// </summary>
        protected override Point GetCenter()
            => new((int)Math.Round(Vertices.Average(v => v.X)), (int)Math.Round(Vertices.Average(v => v.Y)));

        public override Rectangle ToEnclosingRectangle() => EnclosingRectangle(Vertices);

        public override void AddOffset(Point offset)
            => Vertices = Vertices.Select(v => new Point(v.X + offset.X, v.Y + offset.Y)).ToList();

        /// <summary>
        /// Only the stored rotation and area are rounded, because the vertices are already
        /// integers.
        /// </summary>
        public override void ApplyRound(int decimals)
        {
            _rotation = Math.Round(_rotation, decimals);
            _area = Math.Round(_area, decimals);
        }

        /// <summary>
        /// The constructor's ToList gives the clone its own vertex list, and the index is copied
        /// across.
        /// </summary>
        public override IShapeInfo Clone() => new RectangleInfo(Vertices, _rotation, _area) { Index = Index };
    }
}
