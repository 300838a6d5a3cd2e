// Replacement for Emgu.CV (no registry here serves it): conversions between System.Drawing bitmaps and
// images, each a real pixel copy between GDI+ and the OpenCvSharp Mat.
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using OpenCvSharp;

namespace Emgu.CV
{
    public static class BitmapExtension
    {
        public static Image<TColor, TDepth> ToImage<TColor, TDepth>(this Bitmap bitmap)
            where TColor : struct, IColor
            where TDepth : new()
        {
            if (bitmap == null) throw new ArgumentNullException(nameof(bitmap));
            var rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            var data = bitmap.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                using var bgra = new Mat(bitmap.Height, bitmap.Width, MatType.CV_8UC4);
                var row = new byte[bitmap.Width * 4];
                for (var y = 0; y < bitmap.Height; y++)
                {
                    Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
                    Marshal.Copy(row, 0, bgra.Ptr(y), row.Length);
                }
                return new Image<TColor, TDepth>(CvType.ConvertTo<TColor, TDepth>(bgra, typeof(Structure.Bgra)));
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }

        public static Bitmap AsBitmap<TColor, TDepth>(this Image<TColor, TDepth> image)
            where TColor : struct, IColor
            where TDepth : new()
            => image?.ToBitmap();

        /// <summary>A copy of the image as a 24-bit BGR bitmap.</summary>
        internal static Bitmap CopyToBitmap(Mat bgr)
        {
            int width = bgr.Width, height = bgr.Height;
            // This stub always gives a 24-bit bitmap, also for a gray image, whereas Emgu's
            // ToBitmap gives an 8-bit indexed bitmap with a gray palette for a gray byte image.
            var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            try
            {
                var row = new byte[width * 3];
                for (var y = 0; y < height; y++)
                {
                    Marshal.Copy(bgr.Ptr(y), row, 0, row.Length);
                    Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, row.Length);
                }
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
            return bitmap;
        }
    }
}
