/*
 * A step's text value for one process parameter; Load matches it to a property by the parameter's
 * name.
 */
namespace GALMEZA.Vision.DB
{
    public class ProcessParamValue
    {
        public int Id { get; set; }
        public string Value { get; set; }
        public int VstepId { get; set; }
        public int ProcessParameterId { get; set; }
        public ProcessParameter ProcessParameter { get; set; }
    }
}
