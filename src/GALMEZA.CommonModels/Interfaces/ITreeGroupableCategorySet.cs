namespace GALMEZA.CommonModels.Interfaces
{
    /// <summary>
    /// The pending changes of a category tree: nodes added or changed, and nodes removed.
    /// </summary>
    public interface ITreeGroupableCategorySet
    {
        IEnumerable<ITreeGroupable> RegisteredNodes { get; }
        IEnumerable<ITreeGroupable> UnregisteredNodes { get; }
    }
}
