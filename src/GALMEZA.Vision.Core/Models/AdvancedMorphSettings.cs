/*
 * Settable advanced morphology settings: whether Canny runs and its thresholds, a kernel size, a
 * blob area limit and the contour type.
 */
namespace GALMEZA.Vision.Core.Models
{
    public class AdvancedMorphSettings
    {
        public bool ApplyCanny { get; set; }
        public int KernelSize { get; set; }
        public int BlobAreaLimit { get; set; }
        public int CannyLowerThreshold { get; set; }
        public int CannyUpperThreshold { get; set; }
        public ContourType ContourType { get; set; }
    }
}
