namespace GALMEZA.CommonModels.Columnizable
{
    /// <summary>
    /// One presentable row: its index, its name and its values, each under a column name.
    /// </summary>
    public record RowColumnValueSet(uint? Index, string Name, IEnumerable<KeyValuePair<string, object>> RowValues);
}
