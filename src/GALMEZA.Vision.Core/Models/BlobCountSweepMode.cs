namespace GALMEZA.Vision.Core.Models
{
    /// <summary>
    /// The order in which found blobs are indexed.
    /// </summary>
    public enum BlobCountSweepMode
    {
        TopToBottom,
        BottomToTop,
        LeftToRigth,
        RightToLeft,
        LocationReference,
        ByArea
    }
}
