namespace GALMEZA.Vision.DB
{
    public class ProcessParameter
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Position { get; set; }
        public string DefaultValue { get; set; }

        /// <summary>Restricted parameters keep their step values when the process method changes, unless asked otherwise.</summary>
        public bool IsRestricted { get; set; }

        public int ProcessMethodId { get; set; }
    }
}
