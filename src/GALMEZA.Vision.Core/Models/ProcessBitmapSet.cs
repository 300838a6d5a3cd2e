/*
 * Pairs a reference bitmap with a capture bitmap, returns one of them by image type, and disposes
 * both together. Either bitmap may be null; the copying constructor keeps a null as null.
 */
using System.Drawing;

namespace GALMEZA.Vision.Core.Models
{
    /// <summary>
    /// The reference and capture images of a step's run. Owns its bitmaps.
    /// </summary>
    public class ProcessBitmapSet : IDisposable
    {
        public Bitmap Reference { get; }
        public Bitmap Capture { get; }

        public ProcessBitmapSet(Bitmap reference, Bitmap capture)
        {
            Reference = reference;
            Capture = capture;
        }

        /// <summary>A copy with its own bitmaps.</summary>
        public ProcessBitmapSet(ProcessBitmapSet other)
            : this(other.Reference is null ? null : new Bitmap(other.Reference), other.Capture is null ? null : new Bitmap(other.Capture))
        {
        }

        /// <summary>
        /// Reference and capture map to their own bitmaps. ColorBitmap prefers the reference and
        /// falls back to the capture. Live, Merge and any other value get the capture.
        /// </summary>
        public Bitmap GetBitmap(ProcessImageType type) => type switch
        {
            ProcessImageType.Reference => Reference,
            ProcessImageType.ColorBitmap => Reference ?? Capture,
            _ => Capture
        };

        /// <summary>
        /// Disposes the shared bitmaps, so a caller who still needs them afterwards must work on a
        /// copy made by the copying constructor.
        /// </summary>
        public void Dispose()
        {
            Reference?.Dispose();
            Capture?.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
