/*
 * Morphological operations to choose from: dilation, erosion, white or black noise removal,
 * gradient, hit-or-miss, top-hat and black-hat.
 */
namespace GALMEZA.Vision.Core.Models
{
    public enum MorphologicalOperations
    {
        Dilation,
        Erosion,
        RemoveWhiteNoise,
        RemoveBlackNoise,
        MorphologicalGradient,
        MorphologicalHitOrMiss,
        MorphologicalTopHat,
        MorphologicalBlackHat
    }
}
