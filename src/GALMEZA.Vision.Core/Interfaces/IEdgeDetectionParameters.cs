/*
 * Edge detection settings; the Canny kernel size is the shared kernel size unless an implementer
 * overrides it.
 */
namespace GALMEZA.Vision.Core.Interfaces
{
    public interface IEdgeDetectionParameters
    {
        int KernelSize { get; }
        int CannyKernelSize => KernelSize;
        int CannyLowerThreshold { get; }
        int CannyUpperThreshold { get; }
    }
}
