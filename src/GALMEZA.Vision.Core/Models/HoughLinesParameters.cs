using GALMEZA.Vision.Core.Interfaces;

namespace GALMEZA.Vision.Core.Models
{
    /// <summary>Probabilistic Hough transform: resolutions in pixels and degrees, votes, and segment length and gap in pixels.</summary>
    public class HoughLinesParameters : VisionProcessParametersBase, IHoughLinesParameters
    {
        public double RhoResolution { get; set; }
        public double ThetaResolution { get; set; }
        public int IntersectionsThreshold { get; set; }
        public int MinLineLength { get; set; }
        public int MaxGapBetweenLines { get; set; }
    }
}
