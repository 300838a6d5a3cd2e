using Emgu.CV;
using Emgu.CV.Structure;
using GALMEZA.Vision.Core.ImageProcessing;
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.Models;

namespace GALMEZA.Vision.ImageProcessing
{
    /// <summary>
    /// Counts the blobs found as outer contours.
    /// </summary>
    public class ContourBlobCountProcessor : BlobCountProcessorBase<ContourBlobCountParameters>
    {
        public override bool IsObjectManagerRequired => false;

        /// <summary>The blobs of the image as rectangles (see <see cref="IContourDetectionParameters"/>), without those touching
        /// the border when <paramref name="rejectBorderBlobs"/>; the result image frames them.</summary>
        public static Image<Bgr, byte> LocateBlobsThroughContours(Image<Bgr, byte> image, IContourDetectionParameters parameters, out List<VisionObject> rectangles, bool rejectBorderBlobs = false)
            => GALMEZAImaging.LocateContourBlobs(image, out rectangles, parameters.InvertValues, parameters.MinArea, parameters.MaxArea, rejectBorderBlobs);

        protected override Image<Bgr, byte> LocateBlobs(Image<Bgr, byte> source, ContourBlobCountParameters parameters, out List<VisionObject> detectedBlobs)
            => LocateBlobsThroughContours(source, parameters, out detectedBlobs);
    }
}
