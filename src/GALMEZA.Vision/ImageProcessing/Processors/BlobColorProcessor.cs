/*
 * Finds the biggest blob of the ROI image, registers it against the ROI and returns a colour
 * result that compares the expected colour with the blob's measured colour, with the marked image
 * attached.
 */
using Emgu.CV.Structure;
using GALMEZA.Vision.Core.ImageProcessing;
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.Models;
using GALMEZA.Vision.Models.ProcessResults;

namespace GALMEZA.Vision.ImageProcessing
{
    /// <summary>
    /// Judges the mean colour of the ROI's biggest blob against the expected one with its offsets.
    /// </summary>
    public partial class BlobColorProcessor
    {
        public override bool IsObjectManagerRequired => false;

        protected override ProcessColorResult RoiSeparableMethodProcess(IProcessModel processModel, ImageRoiModel<Bgr, byte> inputModel, BlobColorParameters parameters, ImageRoiModel<Bgr, byte> templateModel, out VisionObjectSets visionObjects)
        {
            // The third output, the blob's intensity, is discarded because only the colour is
            // judged here.
            var image = inputModel.Image.LocateBiggestBlob(out var blob, out var color, out _);
            visionObjects = new VisionObjectSets();
            visionObjects.Register(blob, inputModel.Roi);
            // Hue, saturation and value are printed with at most one decimal, so 12.34 shows as
            // 12.3 and 12 shows as 12.
            return new ProcessColorResult(parameters.Expected, color)
            {
                Image = image,
                Details = $"Blob colour: hue {color.Hue:0.#}, saturation {color.Saturation:0.#}, value {color.Value:0.#}"
            };
        }
    }
}
