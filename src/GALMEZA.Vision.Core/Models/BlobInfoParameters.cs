namespace GALMEZA.Vision.Core.Models
{
    /// <summary>The allowed area (pixels) of the blob.</summary>
    public class BlobInfoParameters : VisionProcessParametersBase
    {
        public double MinArea { get; set; }
        public double MaxArea { get; set; }
    }
}
