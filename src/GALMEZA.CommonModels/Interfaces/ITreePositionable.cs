namespace GALMEZA.CommonModels.Interfaces
{
    /// <summary>
    /// Something that can be selected in a node tree (a node or an item under one).
    /// </summary>
    public interface ITreePositionable
    {
    }
}
