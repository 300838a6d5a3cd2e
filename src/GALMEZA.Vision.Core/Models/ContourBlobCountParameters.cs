/*
 * Blob count parameters plus contour limits: inverted polarity and the allowed contour area range.
 */
using GALMEZA.Vision.Core.Interfaces;

namespace GALMEZA.Vision.Core.Models
{
    public class ContourBlobCountParameters : BlobDetectionParameters, IContourDetectionParameters
    {
        public bool InvertValues { get; set; }
        public int MinArea { get; set; }
        public int MaxArea { get; set; }
    }
}
