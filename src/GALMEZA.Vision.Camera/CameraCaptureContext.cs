using System.Drawing;

namespace GALMEZA.Vision.Camera
{
    /// <summary>
    /// How a capture was taken: its size, by which camera, with which preset.
    /// </summary>
    public record CameraCaptureContext(Size Size, GALMEZA.Vision.DB.Camera Camera, CameraControl Preset);
}
