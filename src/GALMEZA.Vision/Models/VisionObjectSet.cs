/*
 * Keeps the objects found in a ROI image both as found and shifted into whole-image coordinates,
 * and rounds both lists together.
 */
using GALMEZA.Vision.DB.Interfaces;

namespace GALMEZA.Vision.Models
{
    /// <summary>
    /// Objects found inside one ROI: as found (local to the ROI image) and offseted to the whole image.
    /// </summary>
    public class VisionObjectSet
    {
        public IRoiDefinition Roi { get; }
        public IReadOnlyList<VisionObject> LocalObjects { get; }
        public IReadOnlyList<VisionObject> OffsetedObjects { get; }

        public VisionObjectSet(IEnumerable<VisionObject> objects, IRoiDefinition roi)
        {
            Roi = roi;
            LocalObjects = objects.ToList();
            // The shift is the top-left corner of the ROI's integer enclosing rectangle, or none
            // without a ROI: with a ROI at (100,50), a local centre (10,20) becomes (110,70).
            var offset = roi?.ToIntegerEnclosingRectangle().Location ?? System.Drawing.Point.Empty;
            OffsetedObjects = LocalObjects.Select(o =>
            {
                // The geometry is cloned so that the offset leaves the local objects where they
                // were.
                var offseted = new VisionObject(o.Name, o.BlobInfo?.Clone());
                offseted.AddOffset(offset);
                return offseted;
            }).ToList();
        }

        public void RoundElements(int decimals)
        {
            foreach (var visionObject in LocalObjects.Concat(OffsetedObjects))
                visionObject.BlobInfo?.ApplyRound(decimals);
        }
    }
}
