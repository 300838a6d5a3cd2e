using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.DB;
using GALMEZA.Vision.Enums;

namespace GALMEZA.Vision.Models
{
    /// <summary>
    /// What to run: a step, on which image, of which nest, in which mode, with or without its preprocesses.
    /// </summary>
    public record VisionProcessingParams(Vstep Vstep, ProcessImageType ImageType, int Nest, ProcessingServiceRunMode RunMode, bool ApplyPreprocessing);
}
