/*
 * Settable edge detection settings with an iteration count; this class does not implement
 * IEdgeDetectionParameters.
 */
namespace GALMEZA.Vision.Core.Models
{
    public class EdgeDetectionParameters
    {
        public int KernelSize { get; set; }
        public int Iterations { get; set; }
        public int CannyLowerThreshold { get; set; }
        public int CannyUpperThreshold { get; set; }
    }
}
