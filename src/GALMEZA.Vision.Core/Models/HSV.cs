namespace GALMEZA.Vision.Core.Models
{
    /// <summary>
    /// A colour in hue (0-180), saturation and value (0-255), with the offsets that an expected colour allows.
    /// </summary>
    public class HSV
    {
        public double Hue { get; set; }
        public double Saturation { get; set; }
        public double Value { get; set; }
        public double HueLowerOffset { get; set; }
        public double HueUpperOffset { get; set; }
        public double SaturationLowerOffset { get; set; }
        public double SaturationUpperOffset { get; set; }
        public double ValueLowerOffset { get; set; }
        public double ValueUpperOffset { get; set; }
    }
}
