namespace GALMEZA.Vision.DB
{
    /// <summary>
    /// A pre-processing applied to a process's images, in order of <see cref="Position"/>.
    /// </summary>
    public class Preprocess
    {
        public int Id { get; set; }
        public bool IsEnabled { get; set; }
        public int Position { get; set; }
        public int VprocessId { get; set; }
        public int PreprocessMethodId { get; set; }
        public PreprocessMethod PreprocessMethod { get; set; }
        public List<PreprocessParamValue> PreprocessParamValues { get; set; } = new();
    }
}
