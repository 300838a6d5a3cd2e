/*
 * A process method entity: its type and parameter list, as CreateProcessMethod builds it.
 */
namespace GALMEZA.Vision.DB
{
    public class ProcessMethod
    {
        public int Id { get; set; }
        public ProcessType Type { get; set; }
        public List<ProcessParameter> ProcessParameters { get; set; } = new();
    }
}
