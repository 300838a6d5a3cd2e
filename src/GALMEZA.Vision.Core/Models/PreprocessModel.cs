/*
 * Builds what a step is pre-processed from. The constructor keeps the step, its bitmap set and the
 * explicit parameters, copies the process's preprocesses, and turns the chosen search zones into
 * ROI definitions. Those definitions are split into processing ROIs and point reference ROIs. A
 * shallow copy shares the step, the bitmap set, the preprocess list and the current bitmap, but
 * gets its own RoiData. Bitmap prefers the bitmap given to SetCurrentBitmap and otherwise reads
 * the set's image of the current type, so SetBitmapType only matters while no current bitmap is
 * set.
 */
using System.Drawing;
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.Core.Utilities.ROI;
using GALMEZA.Vision.DB;

namespace GALMEZA.Vision.Core.Models
{
    /// <summary>
    /// A step ready to be pre-processed: the image chosen by type, the ROIs of its enabled search zones
    /// (or of the one selected), the fiducial offset and rotation, and its process's preprocesses.
    /// </summary>
    public class PreprocessModel : IPreprocessModel, IPreprocessShallowCloneable, IDisposable
    {
        private Bitmap _currentBitmap;

        public Vstep VstepReference { get; }
        public ProcessBitmapSet BitmapSet { get; }
        public ProcessImageType ProcessBitmapType { get; private set; }
        public bool ApplyPreprocessing { get; }
        public RoiData Roi { get; private set; }
        public List<Preprocess> Preprocesses { get; set; }
        public Bitmap Bitmap => _currentBitmap ?? BitmapSet.GetBitmap(ProcessBitmapType);

        public PreprocessModel(Vstep vstep, ProcessBitmapSet bitmapSet, DataOutsideRoiCondition roiCondition, ExplicitProcessParameters parameters)
        {
            VstepReference = vstep ?? throw new ArgumentNullException(nameof(vstep));
            BitmapSet = bitmapSet ?? throw new ArgumentNullException(nameof(bitmapSet));
            ProcessBitmapType = parameters.ImageType;
            ApplyPreprocessing = parameters.ApplyPreprocessing;
            // ToList copies the process's preprocesses, so adding or removing entries here leaves
            // the process's own collection unchanged; a step without a process gets an empty list.
            Preprocesses = vstep.Process?.Preprocesses.ToList() ?? new List<Preprocess>();

            // With a selected position only the zone at that position is taken, even if it is
            // disabled; otherwise every enabled zone is taken. For example, with zones at
            // positions 1 (enabled) and 2 (disabled) and position 2 selected, only zone 2 is used.
            // Ordering by position keeps the definitions in zone order.
            var zones = vstep.SearchZones.Where(z => parameters.SelectedRoiPosition is int position ? z.Position == position : z.IsEnabled)
                                         .OrderBy(z => z.Position)
                                         .Select(ROIUtilities.GetRoiDefinition)
                                         .ToList();
            // Point zones become reference ROIs, and every other shape becomes a ROI to process.
            Roi = new RoiData
            {
                Definitions = zones.Where(r => r.RoiType != ShapeType.Point).ToList(),
                ReferenceRois = zones.Where(r => r.RoiType == ShapeType.Point).ToList(),
                Offset = parameters.Offset,
                Rotation = parameters.Rotation,
                MaskApplication = roiCondition
            };
        }

        protected PreprocessModel(PreprocessModel other, RoiData roi)
        {
            VstepReference = other.VstepReference;
            BitmapSet = other.BitmapSet;
            ProcessBitmapType = other.ProcessBitmapType;
            ApplyPreprocessing = other.ApplyPreprocessing;
            // The preprocess list is shared, not copied, so adding or removing entries through
            // either model changes both.
            Preprocesses = other.Preprocesses;
            _currentBitmap = other._currentBitmap;
            // Without a new RoiData the copy gets a copy of the source's, so editing its
            // definition lists does not touch the source's lists.
            Roi = roi ?? new RoiData(other.Roi);
        }

        public void SetBitmapType(ProcessImageType imageType) => ProcessBitmapType = imageType;

        public void SetCurrentBitmap(Bitmap bitmap) => _currentBitmap = bitmap;

        public virtual IPreprocessModel GetShallowCopy(RoiData newRoi = null) => new PreprocessModel(this, newRoi);

        /// <summary>
        /// Disposing disposes the bitmap set, which every shallow copy of this model shares.
        /// </summary>
        public void Dispose()
        {
            BitmapSet.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
