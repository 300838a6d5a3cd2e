/*
 * Removes lens distortion from a capture. The calibration's focal lengths and principal point are
 * scaled by the ratio of the capture's size to the calibrated size. OpenCV's undistort then remaps
 * the BGR pixels into a new bitmap of the same size.
 */
using System.Drawing;
using Emgu.CV;
using Emgu.CV.Structure;
using OpenCvSharp;

namespace GALMEZA.Vision.Camera
{
    public static class CameraCalibrationUtilities
    {
        /// <summary>Removes the lens distortion of a capture, the calibration scaled to the capture's size.</summary>
        public static Bitmap Undistort(Bitmap bitmap, CameraCalibration calibration, CameraCaptureContext context)
        {
            // For example, calibrated at 1000 wide and captured at 2000, scaleX is 2, so fx and cx
            // double; the distortion coefficients stay unscaled.
            double scaleX = (double)context.Size.Width / calibration.ImageSize.Width;
            double scaleY = (double)context.Size.Height / calibration.ImageSize.Height;
            var m = calibration.CameraMatrix;
            using var cameraMatrix = Mat.FromArray(new double[,] { { m[0] * scaleX, 0, m[2] * scaleX }, { 0, m[4] * scaleY, m[5] * scaleY }, { 0, 0, 1 } });
            using var distortion = Mat.FromArray(calibration.DistortionCoefficients);
            using var source = bitmap.ToImage<Bgr, byte>();
            using var result = new Image<Bgr, byte>(source.Size);
            Cv2.Undistort(source.Mat, result.Mat, cameraMatrix, distortion);
            return result.ToBitmap();
        }
    }
}
