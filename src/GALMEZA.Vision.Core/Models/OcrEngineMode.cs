namespace GALMEZA.Vision.Core.Models
{
    /// <summary>Tesseract's OCR engine modes, with their values.</summary>
    public enum OcrEngineMode
    {
        TesseractOnly,
        LstmOnly,
        TesseractLstmCombined,
        Default
    }
}
