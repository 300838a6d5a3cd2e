/*
 * A match placed by its top-left corner with a fixed size. Validity compares the percent score
 * with the percent threshold, and moving the match shifts only the corner.
 */
using System.Drawing;

namespace GALMEZA.Vision.Core.Models
{
    /// <summary>
    /// Where a template matched best, and how well (percent) against the threshold (percent).
    /// </summary>
    public class TemplateMatchInfo : ShapeInfoBase
    {
        public Point TopLeft { get; private set; }
        public Size Size { get; }
        public double YieldResult { get; private set; }
        public double Threshold { get; private set; }
        /// <summary>
        /// Equality counts as valid: a score of 80 against a threshold of 80 passes.
        /// </summary>
        public bool IsValidMatch => YieldResult >= Threshold;

        public TemplateMatchInfo(Point topLeft, Size size, double yieldResult, double threshold)
        {
            TopLeft = topLeft;
            Size = size;
            YieldResult = yieldResult;
            Threshold = threshold;
        }

        public override double Area => Size.Width * Size.Height;

        /// <summary>
        /// Integer halves, so a 5x5 match at (0,0) has its centre at (2,2).
        /// </summary>
        protected override Point GetCenter() => new(TopLeft.X + Size.Width / 2, TopLeft.Y + Size.Height / 2);

        public override Rectangle ToEnclosingRectangle() => new(TopLeft, Size);

        public override void AddOffset(Point offset) => TopLeft = new Point(TopLeft.X + offset.X, TopLeft.Y + offset.Y);

        /// <summary>
        /// Rounding can change validity: 79.96 rounded to one decimal becomes 80.0 and then passes
        /// a threshold of 80.
        /// </summary>
        public override void ApplyRound(int decimals)
        {
            YieldResult = Math.Round(YieldResult, decimals);
            Threshold = Math.Round(Threshold, decimals);
        }
    }
}
