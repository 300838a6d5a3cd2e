namespace GALMEZA.Vision.Camera
{
    /// <summary>
    /// A preset of camera controls applied to a capture.
    /// </summary>
    public class CameraControl : ICloneable
    {
        public object Clone() => MemberwiseClone();
    }
}
