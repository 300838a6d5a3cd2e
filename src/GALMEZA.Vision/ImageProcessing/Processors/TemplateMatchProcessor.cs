/*
 * Runs a plain template match on each ROI separately and returns the base class's range result
 * unchanged. A template image is required, and a missing one throws before matching. The match
 * object is registered against the ROI it came from. When the process model defines several ROIs,
 * the ROI's index is appended to the object name so matches from different regions stay
 * distinguishable.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.Managers;
using GALMEZA.Vision.Models;
using GALMEZA.Vision.Models.ProcessResults;
using System;
using System.Runtime.Versioning;

namespace GALMEZA.Vision.ImageProcessing
{
    [SupportedOSPlatform("Windows")]
    public class TemplateMatchProcessor : TemplateMatchProcessorBase<TemplateMatchParameters, ProcessRangeResult<double>, Bgr, byte, Bgr, byte>
    {
        public override bool IsSingleRoiProcess => false;

        public override bool IsObjectManagerRequired => false;

        protected override ProcessRangeResult<double> RoiSeparableMethodProcess(IProcessModel processModel, ImageRoiModel<Bgr, byte> sourceModel, TemplateMatchParameters parameters, ImageRoiModel<Bgr, byte> templateModel, out VisionObjectSets visionObjects)
        {
            visionObjects = new VisionObjectSets();
            var image = sourceModel.Image;
            var templateImage = templateModel?.Image;
            if (templateImage is null)
                throw new InvalidOperationException("Template image is null.");
            var result = GetTemplateMatch(image, parameters, templateImage, out var templateMatchObj);
            // Example: a match in the third of three definitions is named with the suffix "_2";
            // with a single ROI the name is left as is.
            if (processModel.Roi.Definitions.Count > 1)
                templateMatchObj.Name += $"_{processModel.Roi.Definitions.IndexOf(sourceModel.Roi)}";
            visionObjects.Register(templateMatchObj, sourceModel.Roi);
            return result;
        }
    }
}
