using System.Drawing;
using Emgu.CV;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.DB.Interfaces;
using Cv = OpenCvSharp;

namespace GALMEZA.Vision.Core.Helpers
{
    /// <summary>
    /// Puts processed ROI images back into the image they came from, the data outside the ROIs as a
    /// <see cref="DataOutsideRoiCondition"/> says.
    /// </summary>
    public static class BitmapMergeUtilities
    {
        /// <summary>The source with each processed ROI image in its place; cropped to the ROIs for the cropping conditions.</summary>
        public static Image<TColor, TDepth> MergeProcessedRoiResultsImage<TColor, TDepth>(IEnumerable<ICroppedRoiModel<TColor, TDepth>> roiModels,
            DataOutsideRoiCondition condition, Image<TColor, TDepth> source)
            where TColor : struct, IColor
            where TDepth : new()
        {
            var models = roiModels.ToList();
            var result = condition == DataOutsideRoiCondition.Keep ? source.Clone() : new Image<TColor, TDepth>(source.Size);
            foreach (var model in models)
                Paste(result, model.Image, model.Roi, model.Offset, condition);

            if (condition is DataOutsideRoiCondition.Keep or DataOutsideRoiCondition.SetToZero || models.Count == 0)
                return result;

            var area = models.Select(m => GetRoiArea(m.Roi, m.Offset, source.Size)).Aggregate(Rectangle.Union);
            using (result)
                return new Image<TColor, TDepth>(result.Mat[ToRect(area)].Clone());
        }

        /// <summary>The source (or a black image of its size) with each ROI image pasted in its place.</summary>
        public static Image<TColor, TDepth> GetResultingImage<TColor, TDepth>(Image<TColor, TDepth> source, ImageRoiModelCollection<TColor, TDepth> pasteableModels,
            DataOutsideRoiCondition condition, Point offset)
            where TColor : struct, IColor
            where TDepth : new()
        {
            var result = condition == DataOutsideRoiCondition.Keep ? source.Clone() : new Image<TColor, TDepth>(source.Size);
            foreach (var model in pasteableModels)
                Paste(result, model.Image, model.Roi, offset, condition);
            return result;
        }

        /// <summary>The part of an image of the given size that a ROI moved by the offset covers.</summary>
        public static Rectangle GetRoiArea(IRoiDefinition roi, Point offset, Size imageSize)
        {
            var rectangle = roi?.ToIntegerEnclosingRectangle() ?? new Rectangle(Point.Empty, imageSize);
            rectangle.Offset(offset);
            return Rectangle.Intersect(rectangle, new Rectangle(Point.Empty, imageSize));
        }

        public static Cv.Rect ToRect(Rectangle rectangle) => new(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);

        /// <summary>Copies the ROI image into the target at the ROI's place; with <see cref="DataOutsideRoiCondition.MaskByRoi"/> only inside the ROI's shape.</summary>
        public static void Paste<TColor, TDepth>(Image<TColor, TDepth> target, Image<TColor, TDepth> roiImage, IRoiDefinition roi, Point offset, DataOutsideRoiCondition condition)
            where TColor : struct, IColor
            where TDepth : new()
        {
            var place = roi?.ToIntegerEnclosingRectangle() ?? new Rectangle(Point.Empty, roiImage.Size);
            place.Offset(offset);
            var area = Rectangle.Intersect(Rectangle.Intersect(place, new Rectangle(Point.Empty, target.Size)),
                new Rectangle(place.Location, roiImage.Size));
            if (area.IsEmpty)
                return;

            using var from = roiImage.Mat[new Cv.Rect(area.X - place.X, area.Y - place.Y, area.Width, area.Height)];
            using var to = target.Mat[ToRect(area)];
            if (condition == DataOutsideRoiCondition.MaskByRoi && roi is AnnulusRoiDefinition annulus)
            {
                using var mask = new Cv.Mat(area.Height, area.Width, Cv.MatType.CV_8UC1, Cv.Scalar.All(0));
                var center = new Cv.Point(annulus.Center.X + offset.X - area.X, annulus.Center.Y + offset.Y - area.Y);
                mask.Circle(center, (int)annulus.OuterRadius, Cv.Scalar.All(255), -1);
                mask.Circle(center, (int)annulus.InnerRadius, Cv.Scalar.All(0), -1);
                from.CopyTo(to, mask);
            }
            else
            {
                from.CopyTo(to);
            }
        }
    }
}
