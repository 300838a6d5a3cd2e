/*
 * Hough line settings: accumulator rho and theta steps, vote threshold, minimum line length and
 * largest allowed gap.
 */
namespace GALMEZA.Vision.Core.Interfaces
{
    public interface IHoughLinesParameters
    {
        double RhoResolution { get; }
        double ThetaResolution { get; }
        int IntersectionsThreshold { get; }
        int MinLineLength { get; }
        int MaxGapBetweenLines { get; }
    }
}
