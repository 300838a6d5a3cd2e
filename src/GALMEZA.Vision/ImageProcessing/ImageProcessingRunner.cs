/*
 * Turns a process model into a result: ImageProcessorFactory builds the processor for the model
 * with the optional vision object manager, the processor runs, and its ProcessResult is returned;
 * the async form runs the same call on the thread pool.
 */
using GALMEZA.Vision.Core.Interfaces;

namespace GALMEZA.Vision.ImageProcessing
{
    /// <summary>
    /// Runs a model through the processor that <see cref="ImageProcessorFactory"/> makes for its process type.
    /// </summary>
    public static class ImageProcessingRunner
    {
        public static IProcessResult ProcessImage(IProcessModel processModel, IImagePreprocessorServiceContainer serviceContainer = null, IVisionObjectManager vObjectManager = null)
        {
            var processor = ImageProcessorFactory.CreateProcessor(processModel, vObjectManager);
            // ProcessResult is read only after this call returns.
            processor.ProcessImage();
            return processor.ProcessResult;
        }

        public static Task<IProcessResult> ProcessImageAsync(IProcessModel processModel, IImagePreprocessorServiceContainer serviceContainer = null, IVisionObjectManager vObjectManager = null)
            => Task.Run(() => ProcessImage(processModel, serviceContainer, vObjectManager));
    }
}
