using GALMEZA.Vision.Core.Interfaces;

namespace GALMEZA.Vision.Core.Models
{
    /// <summary>The template match of a fiducial mark; with <see cref="CompensateAngle"/> its rotation is measured on the mark's blobs.</summary>
    public class FiducialTemplateMatchParameters : TemplateMatchParameters, IContourDetectionParameters
    {
        public bool CompensateAngle { get; set; }
        public bool InvertValues { get; set; }
        public int MinArea { get; set; }
        public int MaxArea { get; set; }
    }
}
