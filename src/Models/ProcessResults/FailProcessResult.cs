using GALMEZA.Vision.Core.Interfaces;

namespace GALMEZA.Vision.Models.ProcessResults
{
    public class FailProcessResult : ProcessSingleResult, IProcessResult
    {
        public override bool Result => false;
    }

}
