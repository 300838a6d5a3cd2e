/*
 * Flip, rotation, scale and outlier colour settings. This is not a VisionProcessParametersBase, so
 * Load does not fill it.
 */
namespace GALMEZA.Vision.Core.Models
{
    public class TransformImageSettings
    {
        public bool FlipHorizontal { get; set; }
        public bool FlipVertical { get; set; }
        public double RotationAngle { get; set; }
        public double Scale { get; set; }
        public int OutlierRedValue { get; set; }
        public int OutlierGreenValue { get; set; }
        public int OutlierBlueValue { get; set; }
    }
}
