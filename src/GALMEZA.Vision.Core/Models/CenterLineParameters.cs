/*
 * Adds Canny edge settings to the inherited Hough line settings; CannyKernelSize is not
 * redeclared, so it returns KernelSize.
 */
using GALMEZA.Vision.Core.Interfaces;

namespace GALMEZA.Vision.Core.Models
{
    /// <summary>Canny edges, then the Hough transform.</summary>
    public class CenterLineParameters : HoughLinesParameters, IEdgeDetectionParameters
    {
        public int KernelSize { get; set; }
        public int CannyLowerThreshold { get; set; }
        public int CannyUpperThreshold { get; set; }
    }
}
