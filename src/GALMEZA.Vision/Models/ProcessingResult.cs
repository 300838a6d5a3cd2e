using System.Drawing;
using GALMEZA.Vision.Core.Interfaces;

namespace GALMEZA.Vision.Models
{
    /// <summary>
    /// The outcome of running a step: a process result and its image, or only an image (learning mode), and the time it took in ms.
    /// </summary>
    public class ProcessingResult
    {
        public Bitmap Bitmap { get; }
        public IProcessResult ProcessResult { get; }
        public double? TimeElapsed { get; }

        private ProcessingResult(Bitmap bitmap, IProcessResult processResult, double? timeElapsed)
        {
            Bitmap = bitmap;
            ProcessResult = processResult;
            TimeElapsed = timeElapsed;
        }

        /// <summary>A result of an image only: a copy of it, which outlives the bitmap set it may come from.</summary>
        public static ProcessingResult GenerateBitmapResult(Bitmap bitmap, double? timeElapsed = null) => new(bitmap is null ? null : new Bitmap(bitmap), null, timeElapsed);

        public static ProcessingResult GenerateFullProcessResult(IProcessResult processResult, double timeElapsed) => new(processResult.Bitmap, processResult, timeElapsed);
    }
}
