// Replacement for Emgu.CV (no registry here serves it): the colour types and structures that
// GALMEZA Vision names, written from its callers.
using System.Drawing;

namespace Emgu.CV.Structure
{
    public struct Bgr : IColor
    {
        public readonly int Dimension => 3;
    }

    public struct Bgra : IColor
    {
        public readonly int Dimension => 4;
    }

    public struct Gray : IColor
    {
        public readonly int Dimension => 1;
    }

    /// <summary>A line segment between two integer points.</summary>
    public struct LineSegment2D
    {
        public LineSegment2D(Point p1, Point p2) { P1 = p1; P2 = p2; }
        public Point P1 { get; set; }
        public Point P2 { get; set; }
        public readonly double Length => Math.Sqrt(Math.Pow(P2.X - P1.X, 2) + Math.Pow(P2.Y - P1.Y, 2));
    }

    /// <summary>A circle with a floating point centre.</summary>
    public struct CircleF
    {
        public CircleF(PointF center, float radius) { Center = center; Radius = radius; }
        public PointF Center { get; set; }
        public float Radius { get; set; }
    }
}

namespace Emgu.CV.Util
{
    /// <summary>A vector of integer points.</summary>
    public class VectorOfPoint : IDisposable
    {
        private readonly List<Point> _points;
        public VectorOfPoint(IEnumerable<Point> points) { _points = points.ToList(); }
        public int Size => _points.Count;
        public Point[] ToArray() => _points.ToArray();
        public void Dispose() => _points.Clear();
    }
}

namespace Emgu.CV.CvEnum
{
    /// <summary>
    /// Of Emgu's interpolation modes only Linear is declared here, with Emgu's value of 1.
    /// </summary>
    public enum Inter { Linear = 1 }

    public enum FontFace { HersheySimplex = 0 }

    public enum AdaptiveThresholdType { MeanC = 0, GaussianC = 1 }
}

namespace Emgu.CV.XImgproc
{
    public enum ThinningTypes { ZhangSuen = 0, GuoHall = 1 }

    public enum LocalBinarizationMethods { Niblack = 0, Sauvola = 1, Wolf = 2, Nick = 3 }
}
