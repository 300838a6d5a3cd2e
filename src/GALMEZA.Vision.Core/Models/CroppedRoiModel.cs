using System.Drawing;
using Emgu.CV;
using GALMEZA.Vision.DB.Interfaces;

namespace GALMEZA.Vision.Core.Models
{
    /// <summary>
    /// A processed ROI image, with what is needed to put it back into the image it was cropped from.
    /// </summary>
    public interface ICroppedRoiModel<TColor, TDepth>
        where TColor : struct, IColor
        where TDepth : new()
    {
        Image<TColor, TDepth> Image { get; }
        IRoiDefinition Roi { get; }
        Size OriginalImageSize { get; }
        Point Offset { get; }
    }

    public class CroppedRoiModel<TColor, TDepth> : ICroppedRoiModel<TColor, TDepth>
        where TColor : struct, IColor
        where TDepth : new()
    {
        public Image<TColor, TDepth> Image { get; }
        public IRoiDefinition Roi { get; }
        public Size OriginalImageSize { get; }
        public Point Offset { get; }

        public CroppedRoiModel(Image<TColor, TDepth> image, IRoiDefinition roi, Size originalImageSize, Point offset)
        {
            Image = image;
            Roi = roi;
            OriginalImageSize = originalImageSize;
            Offset = offset;
        }
    }
}
