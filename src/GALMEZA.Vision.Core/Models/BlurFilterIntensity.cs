/*
 * The blur filters that can be chosen: Gaussian, normalized box or median.
 */
namespace GALMEZA.Vision.Core.Models
{
    public enum BlurFilterIntensity
    {
        Gaussian,
        NormalizedBox,
        Median
    }
}
