using Emgu.CV;
using GALMEZA.Vision.DB.Interfaces;

namespace GALMEZA.Vision.Core.Models
{
    /// <summary>
    /// An image of a ROI (or of the whole image when the ROI is null).
    /// </summary>
    public class ImageRoiModel<TColor, TDepth>
        where TColor : struct, IColor
        where TDepth : new()
    {
        public IRoiDefinition Roi { get; }
        public Image<TColor, TDepth> Image { get; }

        public ImageRoiModel(IRoiDefinition roi, Image<TColor, TDepth> image)
        {
            Roi = roi;
            Image = image;
        }
    }

    public class ImageRoiModelCollection<TColor, TDepth> : List<ImageRoiModel<TColor, TDepth>>
        where TColor : struct, IColor
        where TDepth : new()
    {
        public void AddModel(IRoiDefinition roi, Image<TColor, TDepth> image) => Add(new ImageRoiModel<TColor, TDepth>(roi, image));
    }
}
