using GALMEZA.CommonModels.Interfaces;
using System.ComponentModel.DataAnnotations.Schema;
using System.Drawing;

namespace GALMEZA.Vision.DB
{
    /// <summary>
    /// A process is a node of the process tree: its directory holds its reference and per-nest capture images.
    /// </summary>
    public partial class Vprocess : ITreeGroupable
    {
        [NotMapped]
        public NodeCategory Category => NodeCategory.Process;

        /// <summary>The reference image in memory, saved into the process directory when the node is registered.</summary>
        [NotMapped]
        public Bitmap ReferenceBitmap { get; set; }

        /// <summary>Capture images in memory by nest (nest 1 first), saved into the nest directories when the node is registered.</summary>
        [NotMapped]
        public Dictionary<int, Bitmap> CaptureBitmaps { get; } = new();
    }
}
