/*
 * Key point detectors for feature matching; AKAZE is the fallback choice.
 */
namespace GALMEZA.Vision.Core.Models
{
    public enum FeatureDetectorType
    {
        Brisk,
        ORB,
        SIFT,
        AKAZE
    }
}
