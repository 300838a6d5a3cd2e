using Emgu.CV.Structure;
using GALMEZA.Vision.Core.ImageProcessing;
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.Models;
using GALMEZA.Vision.Models.ProcessResults;

namespace GALMEZA.Vision.ImageProcessing
{
    /// <summary>
    /// Judges the mean gray intensity of the ROI's biggest blob.
    /// </summary>
    public class BlobIntensityProcessor : RoiSeparableImageProcessorBase<BlobIntensityParameters, ProcessRangeResult<double>, Bgr, byte, Bgr, byte>
    {
        public override bool IsSingleRoiProcess => true;
        public override bool IsObjectManagerRequired => false;

        protected override ProcessRangeResult<double> RoiSeparableMethodProcess(IProcessModel processModel, ImageRoiModel<Bgr, byte> inputModel, BlobIntensityParameters parameters, ImageRoiModel<Bgr, byte> templateModel, out VisionObjectSets visionObjects)
        {
            var image = inputModel.Image.LocateBiggestBlob(out var blob, out _, out var intensity);
            visionObjects = new VisionObjectSets();
            visionObjects.Register(blob, inputModel.Roi);
            return new ProcessRangeResult<double>(parameters.MinIntensity, parameters.MaxIntensity, Math.Round(intensity, 2)) { Image = image, Details = $"Blob intensity: {intensity:0.##}" };
        }
    }
}
