using System.Drawing;

namespace GALMEZA.Vision.Core.Models
{
    /// <summary>
    /// How far a part moved and turned in the capture against the reference.
    /// </summary>
    public record FiducialOffset(Point Offset, int Rotation);

    /// <summary>
    /// A fiducial offset and the position of the fiducial search zone it was found in (null when none was found).
    /// </summary>
    public record FiducialResult(Point Offset, int Rotation, int? RoiPosition) : FiducialOffset(Offset, Rotation)
    {
        public static FiducialResult GetDefaultResult() => new(Point.Empty, 0, null);
    }
}
