using GALMEZA.Vision.ImageProcessing.Processor;

namespace GALMEZA.Vision.Core.Interfaces
{
    public interface ITemplateMatchParameters
    {
        /// <summary>The match yield (percent) a template must reach.</summary>
        double Percentage { get; }
        TemplateMatchingType MatchType { get; }
    }
}
