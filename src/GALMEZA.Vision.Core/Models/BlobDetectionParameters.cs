using GALMEZA.Vision.Core.Interfaces;

namespace GALMEZA.Vision.Core.Models
{
    /// <summary>The parameters every blob count has: the expected count range, and how the blobs are indexed and shown.</summary>
    public class BlobDetectionParameters : VisionProcessParametersBase, IBlobDetectionParameters
    {
        public uint ExpectedMin { get; set; }
        public uint ExpectedMax { get; set; }
        public bool ShowIndices { get; set; }
        public BlobCountSweepMode SweepDirection { get; set; }
    }
}
