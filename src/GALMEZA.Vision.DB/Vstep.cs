namespace GALMEZA.Vision.DB
{
    /// <summary>
    /// A step of a process: its search zones and its values of the process method's parameters.
    /// </summary>
    public partial class Vstep
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Position { get; set; }
        public bool IsFiducial { get; set; }
        public int VprocessId { get; set; }
        public Vprocess Process { get; set; }
        public List<SearchZone> SearchZones { get; set; } = new();
        public List<ProcessParamValue> ProcessParamValues { get; set; } = new();
    }
}
