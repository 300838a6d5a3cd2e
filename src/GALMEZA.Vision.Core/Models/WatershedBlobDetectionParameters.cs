namespace GALMEZA.Vision.Core.Models
{
    /// <summary>Blob count by watershed: the foreground (Otsu when <see cref="Binarize"/>, else the non-zero pixels; inverted when
    /// <see cref="InvertValues"/>) opened with a <see cref="KernelSize"/> square <see cref="PreprocessIterations"/> times.</summary>
    public class WatershedBlobDetectionParameters : BlobDetectionParameters
    {
        public int KernelSize { get; set; }
        public bool Binarize { get; set; }
        public bool InvertValues { get; set; }
        public int PreprocessIterations { get; set; }
    }
}
