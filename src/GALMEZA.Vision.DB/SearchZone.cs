namespace GALMEZA.Vision.DB
{
    /// <summary>
    /// A region of interest of a step, stored as coordinates whose meaning depends on its shape.
    /// </summary>
    public class SearchZone
    {
        public int Id { get; set; }
        public int Position { get; set; }
        public bool IsEnabled { get; set; } = true;
        public ShapeType ShapeType { get; set; }
        public int VstepId { get; set; }
        public List<Coordinate> Coordinates { get; set; } = new();
    }
}
