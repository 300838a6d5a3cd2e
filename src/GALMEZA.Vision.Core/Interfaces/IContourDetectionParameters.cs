namespace GALMEZA.Vision.Core.Interfaces
{
    /// <summary>
    /// Which outer contours of an image are blobs: bright ones on a dark background (dark ones when <see cref="InvertValues"/>),
    /// with an area within the limits.
    /// </summary>
    public interface IContourDetectionParameters
    {
        bool InvertValues { get; }
        int MinArea { get; }
        int MaxArea { get; }
    }
}
