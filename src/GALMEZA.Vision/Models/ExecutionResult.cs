namespace GALMEZA.Vision.Models
{
    /// <summary>
    /// A result as exported: its judge type, its judgement and the shapes of its objects.
    /// </summary>
    public record ExecutionResult(JudgementType JudgeType, JudgeResult JudgeResult, List<ExecutionShapeInfo> Shapes);
}
