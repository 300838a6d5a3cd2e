namespace GALMEZA.Vision.Core.Interfaces
{
    /// <summary>
    /// Services of the host program that show pre-processing results; handed in by the library's caller.
    /// </summary>
    public interface IImagePreprocessorServiceContainer
    {
        IDataVisualizerService DataVisualizerService { get; }
    }

    public interface IDataVisualizerService
    {
        void Update();
    }
}
