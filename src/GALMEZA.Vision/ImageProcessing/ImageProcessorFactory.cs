/*
 * Turns a process model into a ready image processor. The model's ProcessType picks which
 * processor class to construct. The new instance is then initialized with the model and the
 * optional vision object manager, and returned. Every call builds a fresh processor, so callers
 * never share an instance.
 */
using System;
using System.Runtime.Versioning;
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.DB;
using GALMEZA.Vision.ImageProcessing.Interfaces;
using GALMEZA.Vision.Interfaces.Managers;
using GALMEZA.Vision.ImageProcessing.Process;

namespace GALMEZA.Vision.ImageProcessing
{
    /// <summary>
    /// Default implementation of image processor factory.
    /// </summary>
    [SupportedOSPlatform("Windows")]
    public static class ImageProcessorFactory
    {
        #region Public members
        /// <summary>
        /// Creates processor 
        /// </summary>
        /// <param name="processModel">The process model to create the processor from.</param>
        /// <param name="vObjectManager">An instance of visions object manager.</param>
        /// <returns>The instance of image processor for specified process type.</returns>
        public static IImageProcessor CreateProcessor(IProcessModel processModel, IVisionObjectManager vObjectManager = null)
        {
            // A null model is rejected before its ProcessType is read, so the caller gets
            // ArgumentNullException rather than a failure inside the switch.
            if (processModel == null) throw new ArgumentNullException(nameof(processModel));

            IImageProcessor processor;

            // Each case creates exactly one processor class for one ProcessType; a ProcessType
            // with no case here reaches the default branch and throws.
            switch (processModel.ProcessType)
            {
                case ProcessType.TemplateMatch:
                    processor = new TemplateMatchProcessor();
                    break;
                case ProcessType.ContourBlobCount:
                    processor = new ContourBlobCountProcessor();
                    break;
                case ProcessType.LineCount:
                    processor = new LineCountProcessor();
                    break;
                case ProcessType.BlobColor:
                    processor = new BlobColorProcessor();
                    break;
                case ProcessType.BlobInfo:
                    processor = new BlobInfoProcessor();
                    break;
                case ProcessType.BlobIntensity:
                    processor = new BlobIntensityProcessor();
                    break;
                case ProcessType.TilesCount:
                    processor = new ChessboardTilesCountProcessor();
                    break;
                case ProcessType.TextRecognition:
                    processor = new TextRecognitionProcessor();
                    break;
                case ProcessType.PointerAngle:
                    processor = new PointerAngleProcessor();
                    break;
                case ProcessType.FiducialIdentification:
                    processor = new FiducialTemplateMatchProcessor();
                    break;
                case ProcessType.PointerCenterLine:
                    processor = new CenterLineProcessor();
                    break;
                case ProcessType.WaterShedBlobCount:
                    processor = new WatershedBlobCountProcessor();
                    break;
                case ProcessType.BriskTemplateMatch:
                    processor = new BriskMatchProcessor();
                    break;
                case ProcessType.ORBTemplateMatch:
                    processor = new ORBMatchProcessor();
                    break;
                case ProcessType.SIFTTemplateMatch:
                    processor = new SIFTMatchProcessor();
                    break;
                case ProcessType.AKAZETemplateMatch:
                    processor = new AKAZEMatchProcessor();
                    break;
                default:
                    // Any enum value without a case ends here, including integers cast to
                    // ProcessType outside the declared members; the message names the value so a
                    // bad configuration can be traced.
                    throw new InvalidOperationException($"Type: '{processModel.ProcessType}' is not a valid processing type.");
            }

            // Initialization is done in one place for every processor type, after construction, so
            // the returned processor already holds the model and the manager; the manager is
            // passed on even when it is null, which is its default.
            processor.Initialize(processModel, vObjectManager);

            return processor;
        }
        #endregion
    }
}
