namespace GALMEZA.Vision.Models
{
    /// <summary>
    /// A judgement: whether it passed, why, and the value judged.
    /// </summary>
    public record JudgeResult(bool Passed, string Details, object Value);
}
