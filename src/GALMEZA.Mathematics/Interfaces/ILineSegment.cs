using System.Drawing;

namespace GALMEZA.Mathematics.Interfaces
{
    /// <summary>A line segment between two integer points.</summary>
    public interface ILineSegment
    {
        Point P1 { get; }
        Point P2 { get; }
        double Length { get; }
    }
}
