using System.Drawing;

namespace GALMEZA.Vision.Camera
{
    /// <summary>
    /// A camera's intrinsic matrix (fx, 0, cx, 0, fy, cy, 0, 0, 1) and distortion coefficients (k1, k2, p1, p2[, k3]),
    /// as calibrated on images of <see cref="ImageSize"/>.
    /// </summary>
    public class CameraCalibration
    {
        public double[] CameraMatrix { get; set; }
        public double[] DistortionCoefficients { get; set; }
        public Size ImageSize { get; set; }
    }
}
