using GALMEZA.Vision.Camera;

namespace GALMEZA.Vision.DB
{
    /// <summary>
    /// A camera of the station: its place from left to right and its calibration, if calibrated.
    /// </summary>
    public class Camera
    {
        public int Id { get; set; }
        public int Position { get; set; }
        public CameraCalibration Calibration { get; set; }
    }
}
