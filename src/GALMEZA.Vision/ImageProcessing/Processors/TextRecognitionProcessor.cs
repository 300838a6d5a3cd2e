/*
 * Reads text from the source ROI with OCR and wraps it in a string result compared against the
 * expected text. The comparison is either a regular expression match or plain text, and in both
 * cases case is ignored. The captured text is trimmed, and when RemoveSpaces is set all remaining
 * whitespace is stripped. The result carries a BGR copy of the ROI image and the text found.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using GALMEZA.Vision.Core.Extensions;
using GALMEZA.Vision.Core.ImageProcessing;
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.Managers;
using GALMEZA.Vision.Models;
using GALMEZA.Vision.Models.ProcessResults;
using System;
using System.Runtime.Versioning;
using System.Text.RegularExpressions;

namespace GALMEZA.Vision.ImageProcessing
{
    [SupportedOSPlatform("Windows")]
    public class TextRecognitionProcessor : RoiSeparableImageProcessorBase<TextRecognitionParameters, ProcessStringResult, Bgr, byte, Bgr, byte>
    {
        public override bool IsSingleRoiProcess => true;

        public override bool IsObjectManagerRequired => false;

        protected override ProcessStringResult RoiSeparableMethodProcess(IProcessModel processModel, ImageRoiModel<Bgr, byte> sourceModel, TextRecognitionParameters parameters, ImageRoiModel<Bgr, byte> templateModel, out VisionObjectSets visionObjects)
        {
            visionObjects = new VisionObjectSets();
            var image = sourceModel.Image;
            var useRegex = parameters.UseRegex;
            var removeSpaces = parameters.RemoveSpaces;
            var expectedText = parameters.ExpectedText;

            // Trim removes only leading and trailing whitespace; internal spaces survive unless
            // RemoveSpaces is set.
            var captured = GALMEZAImaging.OCR(image, parameters.EngineMode, parameters.Language).Trim();
            if (removeSpaces)
                captured = Regex.Replace(captured, @"\s", string.Empty);

            var result = new ProcessStringResult(captured, expectedText, useRegex)
            {
                Image = image.ToBgrImage(),
                Details = "Text found: " + captured
            };
            // Chooses case-insensitive matching to suit the comparison mode: IgnoreCase for regex,
            // OrdinalIgnoreCase for plain text.
            result.ChangeRange(null, useRegex ? RegexOptions.IgnoreCase : StringComparison.OrdinalIgnoreCase);

            return result;
        }
    }
}
