using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.DB;

namespace GALMEZA.Vision.Core.Models
{
    /// <summary>
    /// A step ready to be processed by the processor of its process type.
    /// </summary>
    public class ProcessModel : PreprocessModel, IProcessModel
    {
        public ProcessType ProcessType => VstepReference.Process.ProcessMethod.Type;

        public ProcessModel(Vstep vstep, ProcessBitmapSet bitmapSet, DataOutsideRoiCondition roiCondition, ExplicitProcessParameters parameters)
            : base(vstep, bitmapSet, roiCondition, parameters)
        {
        }

        private ProcessModel(ProcessModel other, RoiData roi) : base(other, roi)
        {
        }

        public override IPreprocessModel GetShallowCopy(RoiData newRoi = null) => new ProcessModel(this, newRoi);
    }
}
