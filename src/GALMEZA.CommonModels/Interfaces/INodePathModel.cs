namespace GALMEZA.CommonModels.Interfaces
{
    /// <summary>
    /// Where a node's directory is: its category and its name.
    /// </summary>
    public interface INodePathModel
    {
        NodeCategory Category { get; }
        string Name { get; }
    }
}
