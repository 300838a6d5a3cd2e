using GALMEZA.CommonModels.Interfaces;

namespace GALMEZA.Vision.DB
{
    /// <summary>
    /// A step is selectable under its process in the tree; its directory and images are its process's.
    /// </summary>
    public partial class Vstep : ITreePositionable
    {
    }
}
