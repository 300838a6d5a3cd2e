using Emgu.CV.Structure;
using GALMEZA.Vision.Core.ImageProcessing;
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.Models;
using GALMEZA.Vision.Models.Interfaces;
using GALMEZA.Vision.Models.ProcessResults;

namespace GALMEZA.Vision.ImageProcessing
{
    /// <summary>
    /// Judges a measure of the ROI's biggest blob against its allowed range.
    /// </summary>
    public abstract class BlobMeasureProcessorBase<TParameters> : RoiSeparableImageProcessorBase<TParameters, ProcessRangeResult<double>, Bgr, byte, Bgr, byte>
        where TParameters : IVisionProcessParameters, new()
    {
        public override bool IsSingleRoiProcess => true;
        public override bool IsObjectManagerRequired => false;

        /// <summary>The range result (with its details) of the blob, placed in the whole image, of mean gray intensity <paramref name="intensity"/>.</summary>
        protected abstract ProcessRangeResult<double> Measure(TParameters parameters, IShapeInfo blob, double intensity);

        protected override ProcessRangeResult<double> RoiSeparableMethodProcess(IProcessModel processModel, ImageRoiModel<Bgr, byte> inputModel, TParameters parameters, ImageRoiModel<Bgr, byte> templateModel, out VisionObjectSets visionObjects)
        {
            var image = inputModel.Image.LocateBiggestBlob(out var blob, out _, out var intensity);
            visionObjects = new VisionObjectSets();
            var result = Measure(parameters, visionObjects.Register(blob, inputModel.Roi).OffsetedObjects[0].BlobInfo, intensity);
            result.Image = image;
            return result;
        }
    }
}
