namespace GALMEZA.CommonModels.Interfaces
{
    /// <summary>
    /// The trees that nodes are grouped in; each has its own data directory.
    /// </summary>
    public enum NodeCategory
    {
        Process
    }
}
