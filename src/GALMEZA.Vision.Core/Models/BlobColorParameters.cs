using GALMEZA.Vision.Core.Interfaces;

namespace GALMEZA.Vision.Core.Models
{
    /// <summary>The expected colour of a blob and the offsets it allows, loaded by the names of <see cref="HSV"/>'s properties.</summary>
    public class BlobColorParameters : IVisionProcessParameters
    {
        public HSV Expected { get; } = new();

        public void LoadFromModel(IProcessModel processModel) => VisionProcessParametersBase.Load(Expected, processModel);
    }
}
