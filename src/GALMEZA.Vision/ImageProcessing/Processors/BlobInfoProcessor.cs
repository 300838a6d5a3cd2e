using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.Models.Interfaces;
using GALMEZA.Vision.Models.ProcessResults;

namespace GALMEZA.Vision.ImageProcessing
{
    /// <summary>
    /// Reports the ROI's biggest blob (centre, area, rotation) and judges its area.
    /// </summary>
    public class BlobInfoProcessor : BlobMeasureProcessorBase<BlobInfoParameters>
    {
        protected override ProcessRangeResult<double> Measure(BlobInfoParameters parameters, IShapeInfo blob, double intensity)
            => new(parameters.MinArea, parameters.MaxArea, blob.Area) { Details = $"Blob centre ({blob.Center.X}, {blob.Center.Y}), area {blob.Area}, rotation {blob.Rotation:0.##}º" };
    }
}
