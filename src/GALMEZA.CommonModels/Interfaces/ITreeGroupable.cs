namespace GALMEZA.CommonModels.Interfaces
{
    /// <summary>
    /// A node of a category tree that owns a directory of its own.
    /// </summary>
    public interface ITreeGroupable : ITreePositionable, INodePathModel
    {
    }
}
