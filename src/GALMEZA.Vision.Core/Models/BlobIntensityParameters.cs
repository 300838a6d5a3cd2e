namespace GALMEZA.Vision.Core.Models
{
    /// <summary>The allowed mean gray intensity (0-255) of the blob.</summary>
    public class BlobIntensityParameters : VisionProcessParametersBase
    {
        public double MinIntensity { get; set; }
        public double MaxIntensity { get; set; }
    }
}
