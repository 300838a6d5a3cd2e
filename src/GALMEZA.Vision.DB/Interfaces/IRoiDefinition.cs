using System.Drawing;

namespace GALMEZA.Vision.DB.Interfaces
{
    /// <summary>
    /// A region of interest in image coordinates, made from and stored as a search zone's coordinates.
    /// </summary>
    public interface IRoiDefinition
    {
        ShapeType RoiType { get; }
        Rectangle ToIntegerEnclosingRectangle();
        IEnumerable<Coordinate> ToDbCoordinates();
    }

    /// <summary>A ROI that may be used on a rotated image.</summary>
    public interface IRotatableRoi
    {
    }

    /// <summary>A ROI made of an external search zone holding an internal one (e.g. a template inside its search area).</summary>
    public interface IDualRoiDefinition : IRoiDefinition
    {
        IRoiDefinition GetInternalSearchZone();
        IRoiDefinition GetExternalSearchZone();

        /// <summary>The internal zone relative to the external one.</summary>
        IRoiDefinition GetLocalInternalDefinition();
    }
}
