/*
 * Marks a process result whose Result is fixed to true.
 */
using GALMEZA.Vision.Core.Interfaces;

namespace GALMEZA.Vision.Models.ProcessResults
{
	public class PassProcessResult : ProcessSingleResult, IProcessResult
	{
		public override bool Result => true;
	}
}
