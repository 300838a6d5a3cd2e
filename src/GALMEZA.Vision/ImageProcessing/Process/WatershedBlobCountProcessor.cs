/*
 * Finds blobs by validating its inputs and passing the source image and four parameter settings to
 * a watershed segmentation routine, which returns the output image and the detected objects.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;

using Emgu.CV;
using Emgu.CV.Structure;

using GALMEZA.Vision.Core.ImageProcessing;
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.Models;

namespace GALMEZA.Vision.ImageProcessing.Process
{
    [SupportedOSPlatform("Windows")]
    public class WatershedBlobCountProcessor : BlobCountProcessorBase<WatershedBlobDetectionParameters>
    {
        public override bool IsObjectManagerRequired => false;

        /// <summary>
        /// Both arguments are checked before any imaging work, so a null input throws
        /// ArgumentNullException and leaves detectedBlobs unassigned.
        /// </summary>
        protected override Image<Bgr, byte> LocateBlobs(Image<Bgr, byte> source, WatershedBlobDetectionParameters parameters, out List<VisionObject> detectedBlobs)
        {
            if (source is null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (parameters is null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            // The settings are passed by position, so their order must match the parameter order
            // of Watershed.
            return GALMEZAImaging.Watershed(source,
                                         out detectedBlobs,
                                         parameters.KernelSize,
                                         parameters.Binarize,
                                         parameters.InvertValues,
                                         parameters.PreprocessIterations);
        }
    }
}
