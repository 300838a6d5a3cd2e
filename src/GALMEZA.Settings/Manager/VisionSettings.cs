namespace GALMEZA.Settings.Manager
{
    /// <summary>
    /// Settings of the vision library: nests per station, where vision data and the database live, and the OCR data.
    /// </summary>
    public class VisionSettings
    {
        public int? NestCount { get; set; }
        public string DataBaseDirectory { get; set; }
        public string DatabaseFile { get; set; }
        public string TessdataDirectory { get; set; }
    }
}
