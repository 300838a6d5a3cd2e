using GALMEZA.Vision.Core.Interfaces;

namespace GALMEZA.Vision.ImageProcessing.Interfaces
{
    public interface IImageProcessor
    {
        void ProcessImage();
        IProcessResult ProcessResult { get; }
    }
}
