/*
 * Summary statistics of a set of rotations: count, mean and standard deviation.
 */
namespace GALMEZA.Vision.Models.Stats
{
    public record RotationInfoStats(int Count, double MeanRotation, double StdDevRotation);
}
