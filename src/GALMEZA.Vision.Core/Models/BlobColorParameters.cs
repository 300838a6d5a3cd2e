namespace GALMEZA.Vision.Core.Models
{
    /// <summary>The expected colour of a blob and the offsets it allows.</summary>
    public class BlobColorParameters : VisionProcessParametersBase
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

        public HSV Expected => new()
        {
            Hue = Hue, Saturation = Saturation, Value = Value,
            HueLowerOffset = HueLowerOffset, HueUpperOffset = HueUpperOffset,
            SaturationLowerOffset = SaturationLowerOffset, SaturationUpperOffset = SaturationUpperOffset,
            ValueLowerOffset = ValueLowerOffset, ValueUpperOffset = ValueUpperOffset
        };
    }
}
