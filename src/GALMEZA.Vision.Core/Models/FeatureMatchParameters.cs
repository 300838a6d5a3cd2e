using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.DB;

namespace GALMEZA.Vision.Core.Models
{
    /// <summary>
    /// Feature match: the key point detector of the step's process type, the ratio a best match must keep to the second best
    /// to count, and how many matching key points locate the template.
    /// </summary>
    public class FeatureMatchParameters : VisionProcessParametersBase
    {
        public FeatureDetectorType Detector { get; set; }
        public double UniquenessThreshold { get; set; }
        public int MinValidKeyPoints { get; set; }

        public override void LoadFromModel(IProcessModel processModel)
        {
            base.LoadFromModel(processModel);
            Detector = processModel.ProcessType switch
            {
                ProcessType.BriskTemplateMatch => FeatureDetectorType.Brisk,
                ProcessType.ORBTemplateMatch => FeatureDetectorType.ORB,
                ProcessType.SIFTTemplateMatch => FeatureDetectorType.SIFT,
                _ => FeatureDetectorType.AKAZE
            };
        }
    }
}
