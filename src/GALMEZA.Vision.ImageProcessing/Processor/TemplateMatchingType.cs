namespace GALMEZA.Vision.ImageProcessing.Processor
{
    /// <summary>
    /// How a template is compared with each place of an image (the normalised OpenCV methods, with their values).
    /// </summary>
    public enum TemplateMatchingType
    {
        SqdiffNormed = 1,
        CcorrNormed = 3,
        CcoeffNormed = 5
    }
}
