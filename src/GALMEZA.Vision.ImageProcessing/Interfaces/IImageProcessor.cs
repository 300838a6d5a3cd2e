using GALMEZA.Vision.Core.Interfaces;

namespace GALMEZA.Vision.ImageProcessing.Interfaces
{
    /// <summary>
    /// Initialize has an empty default body, so processors that need no setup can omit it.
    /// </summary>
    public interface IImageProcessor
    {
        /// <summary>Prepares the processor to run the model (the factory calls it after <c>new</c>).</summary>
        void Initialize(IProcessModel processModel, IVisionObjectManager vObjectManager) { }
        void ProcessImage();
        IProcessResult ProcessResult { get; }
    }
}
