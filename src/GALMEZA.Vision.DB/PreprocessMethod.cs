/*
 * A preprocessing method entity: its type and the parameters it defines.
 */
namespace GALMEZA.Vision.DB
{
    public class PreprocessMethod
    {
        public int Id { get; set; }
        public PreprocessType Type { get; set; }
        public List<PreprocessParameter> PreprocessParameters { get; set; } = new();
    }
}
