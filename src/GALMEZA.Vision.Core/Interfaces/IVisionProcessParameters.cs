namespace GALMEZA.Vision.Core.Interfaces
{
    /// <summary>
    /// Parameters of a process, loaded from the step's process parameter values.
    /// </summary>
    public interface IVisionProcessParameters
    {
        void LoadFromModel(IProcessModel processModel);
    }
}
