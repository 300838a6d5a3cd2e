using System.Drawing;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.DB;

namespace GALMEZA.Vision.Core.Interfaces
{
    /// <summary>
    /// What a processor needs to run a step: its type, its images, ROIs, preprocesses and parameters.
    /// </summary>
    public interface IProcessModel : IPreprocessModel, IPreprocessShallowCloneable
    {
        /// <summary>
        /// The processor kind this model is run for.
        /// </summary>
        ProcessType ProcessType { get; }
        bool ApplyPreprocessing { get; }
        Vstep VstepReference { get; }
        /// <summary>
        /// The image type Bitmap is read from; SetBitmapType changes it.
        /// </summary>
        ProcessImageType ProcessBitmapType { get; }

        /// <summary>Chooses which image of the bitmap set <see cref="IPreprocessModel.Bitmap"/> returns.</summary>
        void SetBitmapType(ProcessImageType imageType);

        /// <summary>Makes <see cref="IPreprocessModel.Bitmap"/> return the given image.</summary>
        void SetCurrentBitmap(Bitmap bitmap);
    }
}
