using GALMEZA.Vision.Core.Models;

namespace GALMEZA.Vision.Core.Interfaces
{
    public interface IPreprocessShallowCloneable
    {
        /// <summary>A copy sharing the images and step, with its own ROI data (a copy of this one's unless given).</summary>
        IPreprocessModel GetShallowCopy(RoiData newRoi = null);
    }
}
