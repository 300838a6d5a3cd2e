using Emgu.CV.Util;

namespace GALMEZA.Vision.Core.Models
{
    /// <summary>
    /// The outcome of a feature match: whether the template was located, how many key points matched,
    /// the template's corners in the image (null when not located) and a description.
    /// </summary>
    public record FeatureMatchResult(bool Found, int KeyPointsCount, VectorOfPoint EnclosingPoints, string Details);
}
