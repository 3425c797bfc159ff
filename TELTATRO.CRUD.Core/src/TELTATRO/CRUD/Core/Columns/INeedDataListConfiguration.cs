namespace TELTATRO.CRUD.Core.Columns
{
    /// <summary>
    /// Marks a column whose values come from another data list of the same data store.
    /// </summary>
    public interface INeedDataListConfiguration
    {
    }
}
