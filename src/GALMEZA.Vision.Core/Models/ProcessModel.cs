using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.DB;

namespace GALMEZA.Vision.Core.Models
{
    /// <summary>
    /// A step ready to be processed by the processor of its process type.
    /// </summary>
    public class ProcessModel : PreprocessModel, IProcessModel
    {
        /// <summary>A fiducial step is a fiducial identification; any other step runs its process's method.</summary>
        public ProcessType ProcessType => VstepReference.IsFiducial ? ProcessType.FiducialIdentification : VstepReference.Process.ProcessMethod.Type;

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
