namespace GALMEZA.Vision.Core.Models
{
    // The plane of an image; the value is the BGR channel index.
    public enum BackplaneType
    {
        Blue = 0,
        Green = 1,
        Red = 2
    }
}
