/*
 * Outcome of an angled fiducial search: offset, integer rotation, the template match and a
 * validity flag that is set on its own.
 */
using System.Drawing;

namespace GALMEZA.Vision.Core.Models
{
    public class FiducialAngledResult
    {
        public Point Offset { get; set; }
        public int Rotation { get; set; }
        public TemplateMatchInfo MatchInfo { get; set; }
        public bool IsValidMatch { get; set; }
    }
}
