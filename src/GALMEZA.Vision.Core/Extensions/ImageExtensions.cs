/*
 * Converts any Emgu image into a new three-channel BGR byte image; a null image throws
 * ArgumentNullException instead of converting.
 */
using Emgu.CV;
using Emgu.CV.Structure;

namespace GALMEZA.Vision.Core.Extensions
{
    public static class ImageExtensions
    {
        /// <summary>A BGR byte copy of the image.</summary>
        public static Image<Bgr, byte> ToBgrImage<TColor, TDepth>(this Image<TColor, TDepth> image)
            where TColor : struct, IColor
            where TDepth : new()
            => (image ?? throw new ArgumentNullException(nameof(image))).Convert<Bgr, byte>();
    }
}
