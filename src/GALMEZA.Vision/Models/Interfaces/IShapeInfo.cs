/*
 * Geometry of a found object that VisionObjectSet clones, shifts by the ROI offset and rounds, and
 * that results read for its centre and enclosing rectangle.
 */
using System.Drawing;

namespace GALMEZA.Vision.Models.Interfaces
{
    /// <summary>
    /// Geometry of a found object.
    /// </summary>
    public interface IShapeInfo
    {
        uint Index { get; set; }
        Point Center { get; set; }
        double Area { get; }
        double Rotation { get; }
        Rectangle ToEnclosingRectangle();
        void ApplyRound(int decimals);
        void AddOffset(Point offset);
        IShapeInfo Clone();
    }
}
