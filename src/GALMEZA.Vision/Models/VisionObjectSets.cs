/*
 * Collects one object set per ROI in registration order and flattens the shifted objects of all
 * sets into a single list.
 */
using GALMEZA.Vision.DB.Interfaces;

namespace GALMEZA.Vision.Models
{
    /// <summary>
    /// The object sets of every ROI a process ran on.
    /// </summary>
    public class VisionObjectSets : List<VisionObjectSet>
    {
        public VisionObjectSet Register(VisionObject visionObject, IRoiDefinition roi)
            => Register(new VisionObjectSet(new[] { visionObject }, roi));

        /// <summary>
        /// Returns the added set so that callers can read its offseted objects at once.
        /// </summary>
        public VisionObjectSet Register(VisionObjectSet set)
        {
            Add(set);
            return set;
        }

        public VisionObjectSet RegisterRange(IEnumerable<VisionObject> visionObjects, IRoiDefinition roi)
            => Register(new VisionObjectSet(visionObjects, roi));

        /// <summary>
        /// Appends the other collection's sets as they are, with no new offset applied.
        /// </summary>
        public void RegisterRange(VisionObjectSets sets) => AddRange(sets);

        public List<VisionObject> GetOffsetedVisionObjectList() => this.SelectMany(s => s.OffsetedObjects).ToList();

        public void RoundElements(int decimals) => ForEach(s => s.RoundElements(decimals));
    }
}
