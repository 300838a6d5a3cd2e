using System.Drawing;
using GALMEZA.Vision.DB.Interfaces;

namespace GALMEZA.Vision.Core.Models
{
    /// <summary>
    /// The ROIs a model is processed on, the reference ROIs (points), the fiducial offset and rotation to apply,
    /// and what becomes of the data outside the ROIs.
    /// </summary>
    public class RoiData
    {
        public List<IRoiDefinition> Definitions { get; set; } = new();
        public List<IRoiDefinition> ReferenceRois { get; set; } = new();
        public Point Offset { get; set; }
        public int Rotation { get; set; }
        public DataOutsideRoiCondition MaskApplication { get; set; }

        public RoiData()
        {
        }

        public RoiData(RoiData existingData)
        {
            // New lists are made, but the definitions in them are the same objects as in the
            // source.
            Definitions = existingData.Definitions.ToList();
            ReferenceRois = existingData.ReferenceRois.ToList();
            Offset = existingData.Offset;
            Rotation = existingData.Rotation;
            MaskApplication = existingData.MaskApplication;
        }
    }
}
