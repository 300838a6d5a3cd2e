using System.ComponentModel.DataAnnotations.Schema;

namespace GALMEZA.Vision.DB
{
    public class PreprocessParamValue
    {
        public int Id { get; set; }
        public string Value { get; set; }
        public int PreprocessId { get; set; }
        public int PreprocessParameterId { get; set; }
        public PreprocessParameter PreprocessParameter { get; set; }

        /// <summary>The parameter this value is for (the name one code version gave <see cref="PreprocessParameter"/>).</summary>
        [NotMapped]
        public PreprocessParameter ParameterKey => PreprocessParameter;
    }
}
