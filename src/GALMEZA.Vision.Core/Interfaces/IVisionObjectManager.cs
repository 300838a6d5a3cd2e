using GALMEZA.Vision.Models;

namespace GALMEZA.Vision.Core.Interfaces
{
    /// <summary>
    /// Keeps the vision objects that each step found, for later steps.
    /// </summary>
    public interface IVisionObjectManager
    {
        void AddOrReplace(uint stepId, IEnumerable<VisionObject> objects);

        /// <summary>The objects of the step, or null when it has none registered.</summary>
        IReadOnlyList<VisionObject> GetValue(uint stepId);
    }
}
