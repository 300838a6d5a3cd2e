/*
 * Pairs a name with shape geometry and hands offsetting to that geometry.
 */
using System.Drawing;
using GALMEZA.Vision.Models.Interfaces;

namespace GALMEZA.Vision.Models
{
    /// <summary>
    /// A named object found by a vision process.
    /// </summary>
    public class VisionObject
    {
        public string Name { get; set; }
        public IShapeInfo BlobInfo { get; set; }

        public VisionObject()
        {
        }

        public VisionObject(string name, IShapeInfo blobInfo)
        {
            Name = name;
            BlobInfo = blobInfo;
        }

        /// <summary>
        /// Shifts BlobInfo in place and does nothing when it is null; VisionObjectSet clones first
        /// so that local objects keep their coordinates.
        /// </summary>
        public void AddOffset(Point offset) => BlobInfo?.AddOffset(offset);
    }
}
