/*
 * Template match settings: the percent threshold (catalog default 80) and the matching method
 * (default CcoeffNormed).
 */
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.ImageProcessing.Processor;

namespace GALMEZA.Vision.Core.Models
{
    public class TemplateMatchParameters : VisionProcessParametersBase, ITemplateMatchParameters
    {
        public double Percentage { get; set; }
        public TemplateMatchingType MatchType { get; set; }
    }
}
