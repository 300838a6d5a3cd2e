/*
 * A marker interface that adds no members to the vision process parameters.
 */
namespace GALMEZA.Vision.Core.Interfaces
{
    public interface IProcessParameters : IVisionProcessParameters
    {
    }
}
