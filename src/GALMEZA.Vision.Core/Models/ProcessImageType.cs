namespace GALMEZA.Vision.Core.Models
{
    public enum ProcessImageType
    {
        Reference,
        Capture,
        Captured = Capture,
        Live,
        Merge,
        /// <summary>The original colour image a template is taken from: the reference, else the capture.</summary>
        ColorBitmap,
        ImageTypeOriginal = ColorBitmap
    }
}
