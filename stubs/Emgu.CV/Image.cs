// Replacement for Emgu.CV (no registry here serves it): only the members that GALMEZA Vision calls,
// written from those callers. An Image holds an OpenCvSharp Mat; the colour type decides the channel
// count and the depth type decides the Mat depth.
using System.Drawing;
using OpenCvSharp;
using Size = System.Drawing.Size;

namespace Emgu.CV
{
    /// <summary>A colour type of an <see cref="Image{TColor,TDepth}"/>.</summary>
    public interface IColor
    {
        /// <summary>Number of channels of the colour.</summary>
        int Dimension { get; }
    }

    public class Image<TColor, TDepth> : IDisposable
        where TColor : struct, IColor
        where TDepth : new()
    {
        /// <summary>The OpenCvSharp matrix holding the pixels.</summary>
        public Mat Mat { get; private set; }

        /// <summary>Takes ownership of a matrix already in this image's colour and depth.</summary>
        public Image(Mat mat)
        {
            if (mat.Type() != CvType.Of<TColor, TDepth>())
                throw new ArgumentException($"Matrix type {mat.Type()} does not match {typeof(TColor).Name}/{typeof(TDepth).Name}.");
            Mat = mat;
        }

        public Image(Size size) : this(new Mat(size.Height, size.Width, CvType.Of<TColor, TDepth>(), Scalar.All(0))) { }

        public Image(int width, int height) : this(new Size(width, height)) { }

        public Image(string fileName)
        {
            using var read = Cv2.ImRead(fileName, ImreadModes.Unchanged);
            if (read.Empty())
                throw new ArgumentException($"Could not read image '{fileName}'.", nameof(fileName));
            Mat = CvType.ConvertTo<TColor, TDepth>(read);
        }

        public Size Size => new(Mat.Width, Mat.Height);
        public int Width => Mat.Width;
        public int Height => Mat.Height;
        public int NumberOfChannels => Mat.Channels();

        public Image<TColor, TDepth> Clone() => new(Mat.Clone());

        /// <summary>A copy of the pixels as a 24-bit bitmap.</summary>
        public Bitmap ToBitmap()
        {
            using var bgr = CvType.ConvertTo<Structure.Bgr, byte>(Mat, typeof(TColor));
            return BitmapExtension.CopyToBitmap(bgr);
        }

        /// <summary>Converts colour and depth; values keep their scale, as Emgu does.</summary>
        public Image<TOtherColor, TOtherDepth> Convert<TOtherColor, TOtherDepth>()
            where TOtherColor : struct, IColor
            where TOtherDepth : new()
            => new(CvType.ConvertTo<TOtherColor, TOtherDepth>(Mat, typeof(TColor)));

        public void Dispose()
        {
            Mat?.Dispose();
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>Matrix types and conversions between colour and depth types.</summary>
    public static class CvType
    {
        public static MatType Of<TColor, TDepth>() where TColor : struct, IColor
            => MatType.MakeType(DepthOf(typeof(TDepth)), new TColor().Dimension);

        public static int DepthOf(Type depth) =>
            depth == typeof(byte) ? MatType.CV_8U :
            depth == typeof(float) ? MatType.CV_32F :
            depth == typeof(double) ? MatType.CV_64F :
            throw new NotSupportedException($"Depth type {depth.Name} is not supported.");

        /// <summary>Returns a new matrix with the colour and depth of <typeparamref name="TColor"/>/<typeparamref name="TDepth"/>.
        /// <paramref name="sourceColor"/> is the colour type of <paramref name="source"/>, else taken from its channel count.</summary>
        public static Mat ConvertTo<TColor, TDepth>(Mat source, Type sourceColor = null) where TColor : struct, IColor
        {
            var target = Of<TColor, TDepth>();
            var from = sourceColor?.Name ?? (source.Channels() switch { 1 => "Gray", 3 => "Bgr", _ => "Bgra" });
            var colored = ConvertColor(source, from, typeof(TColor).Name);
            if (colored.Depth() == target.Depth)
                return ReferenceEquals(colored, source) ? source.Clone() : colored;
            var result = new Mat();
            colored.ConvertTo(result, target);
            if (!ReferenceEquals(colored, source)) colored.Dispose();
            return result;
        }

        private static Mat ConvertColor(Mat source, string from, string to)
        {
            if (from == to) return source;
            var code = (from, to) switch
            {
                ("Gray", "Bgr") => ColorConversionCodes.GRAY2BGR,
                ("Bgr", "Gray") => ColorConversionCodes.BGR2GRAY,
                ("Bgra", "Gray") => ColorConversionCodes.BGRA2GRAY,
                ("Bgra", "Bgr") => ColorConversionCodes.BGRA2BGR,
                _ => throw new NotSupportedException($"Conversion from {from} to {to} is not supported.")
            };
            var result = new Mat();
            Cv2.CvtColor(source, result, code);
            return result;
        }
    }
}
