namespace GALMEZA.Databases.Models
{
    /// <summary>
    /// What a process reports: a value, objects, both or neither.
    /// </summary>
    public enum ObjectResultType
    {
        /// <summary>
        /// Their numeric values follow this order, from 0 for None to 4 for Objects.
        /// </summary>
        None,
        NoObjects,
        OnlyValue,
        OnlyObject,
        Objects
    }
}
