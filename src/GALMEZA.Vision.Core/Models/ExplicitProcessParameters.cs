using System.Drawing;

namespace GALMEZA.Vision.Core.Models
{
    /// <summary>
    /// How a step is run: with its preprocesses or not, the fiducial offset and rotation, the image to process,
    /// and optionally only one of its search zones.
    /// </summary>
    public class ExplicitProcessParameters
    {
        public bool ApplyPreprocessing { get; }
        public Point Offset { get; }
        public int Rotation { get; }
        public ProcessImageType ImageType { get; }
        public int? SelectedRoiPosition { get; }

        public ExplicitProcessParameters(bool applyPreprocessing, Point offset, int rotation, ProcessImageType imageType)
        {
            ApplyPreprocessing = applyPreprocessing;
            Offset = offset;
            Rotation = rotation;
            ImageType = imageType;
        }

        /// <summary>Runs only the search zone at <paramref name="selectedRoiPosition"/> on the capture, as the builder does (debug mode applies the preprocesses).</summary>
        public ExplicitProcessParameters(bool debugMode, int selectedRoiPosition)
            : this(debugMode, Point.Empty, 0, ProcessImageType.Capture)
        {
            SelectedRoiPosition = selectedRoiPosition;
        }
    }
}
