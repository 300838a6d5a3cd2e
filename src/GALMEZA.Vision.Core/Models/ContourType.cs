namespace GALMEZA.Vision.Core.Models
{
    // Which contours of a binary image an operation takes: the outer ones only, or all of them (holes too).
    public enum ContourType
    {
        External,
        All
    }
}
