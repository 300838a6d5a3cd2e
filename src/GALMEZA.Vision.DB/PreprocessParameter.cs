/*
 * One parameter that a preprocessing method defines, with its order and its default as text.
 */
namespace GALMEZA.Vision.DB
{
    public class PreprocessParameter
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Position { get; set; }
        public string DefaultValue { get; set; }
        public int PreprocessMethodId { get; set; }
    }
}
