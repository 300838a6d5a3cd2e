namespace GALMEZA.Vision.Core.Models
{
    /// <summary>The Hough parameters, the step whose line is the pointer's previous position, and the allowed angle (degrees).</summary>
    public class PointerAngleParameters : HoughLinesParameters
    {
        public int? StepId { get; set; }
        public double MinAngle { get; set; }
        public double MaxAngle { get; set; }
        public bool DisplayLines { get; set; }
    }
}
