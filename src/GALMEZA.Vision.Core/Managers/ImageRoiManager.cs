using System.Drawing;
using Emgu.CV;
using GALMEZA.Vision.Core.Helpers;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.DB.Interfaces;

namespace GALMEZA.Vision.Core.Managers
{
    /// <summary>
    /// Gives the part of an image that a ROI (moved by an offset) covers. The image is expected to be rotated
    /// already: the ROI is not rotated.
    /// </summary>
    public class ImageRoiManager<TColor, TDepth> : IDisposable
        where TColor : struct, IColor
        where TDepth : new()
    {
        private readonly bool _ownsImage;

        public Image<TColor, TDepth> Image { get; }
        public IRoiDefinition Roi { get; private set; }
        public Point RoiOffset { get; private set; }

        /// <param name="isProcessingBuffer">The image is a buffer given to this manager, which disposes it.</param>
        public ImageRoiManager(Image<TColor, TDepth> image, bool isProcessingBuffer = false)
        {
            Image = image ?? throw new ArgumentNullException(nameof(image));
            _ownsImage = isProcessingBuffer;
        }

        public ImageRoiManager(Bitmap bitmap, bool isProcessingBuffer = false) : this(bitmap.ToImage<TColor, TDepth>(), true)
        {
        }

        public ImageRoiManager(Image<TColor, TDepth> image, IRoiDefinition roi, Point offset = default, int rotation = 0,
            bool isProcessingBuffer = false, bool autoCropRotatedRoi = false) : this(image, isProcessingBuffer)
        {
            SetNewRoi(roi, offset, rotation);
        }

        public void SetNewRoi(IRoiDefinition roi, Point roiOffset = default, int roiRotation = 0)
        {
            Roi = roi;
            RoiOffset = roiOffset;
        }

        /// <summary>A copy of the part of the image that the ROI covers.</summary>
        public Image<TColor, TDepth> RoiOnlyImage => GetImageCopy(DataOutsideRoiCondition.Keep);

        public Image<TColor, TDepth> GetRoiOnlyCopy() => GetImageCopy(DataOutsideRoiCondition.Keep);

        /// <summary>A copy of the part of the image that the ROI covers; data outside the ROI's shape is kept or blacked out as the condition says.</summary>
        public Image<TColor, TDepth> GetImageCopy(DataOutsideRoiCondition condition)
        {
            var area = BitmapMergeUtilities.GetRoiArea(Roi, RoiOffset, Image.Size);
            using var part = Image.Mat[BitmapMergeUtilities.ToRect(area)];
            var crop = new Image<TColor, TDepth>(part.Clone());
            if (condition == DataOutsideRoiCondition.Keep)
                return crop;
            using var _ = crop;
            var result = new Image<TColor, TDepth>(crop.Size);
            BitmapMergeUtilities.Paste(result, crop, Roi, new Point(-area.X + RoiOffset.X, -area.Y + RoiOffset.Y), condition);
            return result;
        }

        public void Dispose()
        {
            if (_ownsImage)
                Image.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
