/*
 * Kind of judgement a result makes; ProcessSingleResult always reports Range.
 */
namespace GALMEZA.Vision.Models
{
    public enum JudgementType
    {
        Unknown,
        Range,
        String,
        Color,
        FiducialAngled,
        MultipleProcess
    }
}
