using System.Drawing;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.DB;

namespace GALMEZA.Vision.Core.Interfaces
{
    /// <summary>
    /// What pre-processing needs: the image, its regions of interest and the preprocesses to apply.
    /// </summary>
    public interface IPreprocessModel
    {
        Bitmap Bitmap { get; }
        RoiData Roi { get; }
        List<Preprocess> Preprocesses { get; set; }
    }
}
