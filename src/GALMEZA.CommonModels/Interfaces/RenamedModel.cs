namespace GALMEZA.CommonModels.Interfaces
{
    /// <summary>
    /// A node that has been renamed; as a path model it is where the node was, under its old name.
    /// </summary>
    public class RenamedModel<T> : INodePathModel where T : INodePathModel
    {
        public T Node { get; }
        public string OldName { get; }

        public NodeCategory Category => Node.Category;
        public string Name => OldName;

        public RenamedModel(T node, string oldName)
        {
            Node = node;
            OldName = oldName;
        }
    }
}
