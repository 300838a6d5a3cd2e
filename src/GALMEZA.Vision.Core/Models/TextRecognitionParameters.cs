/*
 * OCR step settings, each filled from the step's value or the catalog default of the same name.
 */
namespace GALMEZA.Vision.Core.Models
{
    public class TextRecognitionParameters : VisionProcessParametersBase
    {
        public string ExpectedText { get; set; }
        public bool UseRegex { get; set; }
        public bool RemoveSpaces { get; set; }
        public OcrEngineMode EngineMode { get; set; }
        public string Language { get; set; }
    }
}
