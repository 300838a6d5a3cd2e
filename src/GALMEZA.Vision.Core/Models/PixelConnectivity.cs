namespace GALMEZA.Vision.Core.Models
{
    // Which neighbours of a pixel count: the 4 sharing an edge, or all 8.
    public enum PixelConnectivity
    {
        Connectivity4 = 4,
        Connectivity8 = 8
    }
}
