using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.Models.Interfaces;
using GALMEZA.Vision.Models.ProcessResults;

namespace GALMEZA.Vision.ImageProcessing
{
    /// <summary>
    /// Judges the mean gray intensity of the ROI's biggest blob.
    /// </summary>
    public class BlobIntensityProcessor : BlobMeasureProcessorBase<BlobIntensityParameters>
    {
        protected override ProcessRangeResult<double> Measure(BlobIntensityParameters parameters, IShapeInfo blob, double intensity)
            => new(parameters.MinIntensity, parameters.MaxIntensity, Math.Round(intensity, 2)) { Details = $"Blob intensity: {intensity:0.##}" };
    }
}
