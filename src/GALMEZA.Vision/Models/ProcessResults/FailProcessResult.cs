/*
 * Marks a process result whose Result is always false, optionally carrying the failing image, the
 * detected objects and the failure message as Details.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using GALMEZA.Vision.Core.Interfaces;

namespace GALMEZA.Vision.Models.ProcessResults
{
    public class FailProcessResult : ProcessSingleResult, IProcessResult
    {
        public override bool Result => false;

        public FailProcessResult()
        {
        }

        public FailProcessResult(Image<Bgr, byte> image, IEnumerable<VisionObject> objects, string failMessage)
        {
            Image = image;
            // A null object sequence becomes an empty list, so Objects is not null after this
            // constructor.
            Objects = objects?.ToList() ?? new List<VisionObject>();
            Details = failMessage;
        }
    }

}
