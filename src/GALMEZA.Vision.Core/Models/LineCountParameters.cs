namespace GALMEZA.Vision.Core.Models
{
    /// <summary>The Canny and Hough parameters of <see cref="CenterLineParameters"/>, the expected count, and how far apart
    /// (pixels) two segments of about the same direction may lie and still be one line.</summary>
    public class LineCountParameters : CenterLineParameters
    {
        public uint ExpectedMin { get; set; }
        public uint ExpectedMax { get; set; }
        public int LineMergeDistance { get; set; }
    }
}
