/*
 * Blob detection parameters: an expected minimum and maximum, whether indices are shown, and the
 * indexing sweep order.
 */
using GALMEZA.Vision.Core.Models;

namespace GALMEZA.Vision.Core.Interfaces
{
    public interface IBlobDetectionParameters : IVisionProcessParameters
    {
        uint ExpectedMin { get; }
        uint ExpectedMax { get; }
        bool ShowIndices { get; }
        BlobCountSweepMode SweepDirection { get; }
    }
}
