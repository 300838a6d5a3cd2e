using Emgu.CV.Structure;
using GALMEZA.Vision.Core.ImageProcessing;
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.Models;
using GALMEZA.Vision.Models.ProcessResults;

namespace GALMEZA.Vision.ImageProcessing
{
    /// <summary>
    /// Reports the ROI's biggest blob (centre, area, rotation) and judges its area.
    /// </summary>
    public class BlobInfoProcessor : RoiSeparableImageProcessorBase<BlobInfoParameters, ProcessRangeResult<double>, Bgr, byte, Bgr, byte>
    {
        public override bool IsSingleRoiProcess => true;
        public override bool IsObjectManagerRequired => false;

        protected override ProcessRangeResult<double> RoiSeparableMethodProcess(IProcessModel processModel, ImageRoiModel<Bgr, byte> inputModel, BlobInfoParameters parameters, ImageRoiModel<Bgr, byte> templateModel, out VisionObjectSets visionObjects)
        {
            var image = inputModel.Image.LocateBiggestBlob(out var blob, out _, out _);
            visionObjects = new VisionObjectSets();
            var info = visionObjects.Register(blob, inputModel.Roi).OffsetedObjects[0].BlobInfo;
            return new ProcessRangeResult<double>(parameters.MinArea, parameters.MaxArea, info.Area)
            {
                Image = image,
                Details = $"Blob centre ({info.Center.X}, {info.Center.Y}), area {info.Area}, rotation {info.Rotation:0.##}º"
            };
        }
    }
}
