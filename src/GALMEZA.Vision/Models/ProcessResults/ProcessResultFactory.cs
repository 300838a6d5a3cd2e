/*
 * Supplies a preset int range result built from the values 0, 1 and 0.
 */
namespace GALMEZA.Vision.Models.ProcessResults
{
	public static class ProcessResultFactory
	{
		public static ProcessRangeResult<int> CreatePassedResult() => new ProcessRangeResult<int>(0, 1, 0);
	}
}
