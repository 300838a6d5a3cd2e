using Emgu.CV;
using Emgu.CV.Structure;
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.Core.Utilities;
using GALMEZA.Vision.DB;
using GALMEZA.Vision.ImageProcessing.Processor;
using GALMEZA.Vision.Managers;
using GALMEZA.Vision.Models;
using GALMEZA.Vision.Models.Interfaces;
using GALMEZA.Vision.Models.ProcessResults;
using Serilog;
using GALMEZAImaging = GALMEZA.Vision.Core.ImageProcessing.GALMEZAImaging;

namespace GALMEZA.Vision.ImageProcessing
{
    /// <summary>
    /// Base for processors that locate a template in an image and report its yield to
    /// RoundingDecimals places.
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("Windows")]
    public abstract class TemplateMatchProcessorBase<TTemplateMatchParameters, TProcessResultRoi, TColorIn, TDepthIn, TColorOut, TDepthOut>
        : RoiSeparableImageProcessorBase<TTemplateMatchParameters, TProcessResultRoi, TColorIn, TDepthIn, TColorOut, TDepthOut>
        where TTemplateMatchParameters : ITemplateMatchParameters, IVisionProcessParameters, new()
        where TProcessResultRoi : IProcessResult
        where TColorIn : struct, IColor
        where TDepthIn : new()
        where TColorOut : struct, IColor
        where TDepthOut : new()
    {
        /// <summary>
        /// Rounding decimals for yield result.
        /// </summary>
        public const int RoundingDecimals = 5;

        /// <summary>
        /// Finds a match between given source and template images.
        /// </summary>
        /// <param name="source">Source image used to find the given template.</param>
        /// <param name="parameters">The given <see cref="ITemplateMatchParameters"/> used to find the match.</param>
        /// <param name="template">The template searched in the source image.</param>
        /// <param name="templateMatchObj">The <see cref="VisionObject"/> generated from the match information.</param>
        /// <returns>An ammending <see cref="ProcessRangeResult{T}"/> depending whether the match is found.</returns>
        public static ProcessRangeResult<double> GetTemplateMatch(Image<Bgr, byte> source, ITemplateMatchParameters parameters,
            Image<Bgr, byte> template, out VisionObject templateMatchObj)
        {
            // Percentage is in percent, and the matcher takes a fraction: 85 becomes 0.85.
            double usedThreshold = parameters.Percentage / 100d;
            Image<Bgr, byte> result = GALMEZAImaging.LocateMatch(source, template, usedThreshold, out TemplateMatchInfo matchZone, parameters.MatchType);
            // The match is rounded before anything below reports it, so results, details and logs
            // carry at most five decimals.
            matchZone = ShapeUtilities.ApplyRound(matchZone, RoundingDecimals) as TemplateMatchInfo;

            // The threshold, 100 and the yield are all in percent, as the details and the log
            // show.
            ProcessRangeResult<double> processResult = new(matchZone.Threshold, 100, matchZone.YieldResult)
            {
                Image = result,
                Details = $"Yield result: {matchZone.YieldResult}%"
            };

            // The match zone is handed back even when the match is not valid.
            templateMatchObj = new VisionObject
            {
                Name = "Match_zone",
                BlobInfo = matchZone
            };

            // The zone is logged only for a valid match, while the yield and threshold are logged
            // either way.
            if (matchZone.IsValidMatch)
            {
                Log.Debug<TemplateMatchInfo>("Match zone: {@MatchZone}", matchZone);
            }

            Log.Debug<double, double>("Best match: {Yield} % with threshold: {Threshold} %", matchZone.YieldResult, matchZone.Threshold);

            return processResult;
        }
    }
}
