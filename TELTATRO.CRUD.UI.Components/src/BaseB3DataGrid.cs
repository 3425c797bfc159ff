namespace TELTATRO.CRUD.UI.Components;

/// <summary>What the grids share.</summary>
public abstract class BaseB3DataGrid<TDataListIdentifierType>
{
    /// <summary>
    /// The key, in each SortableCalculatedColumns entry, of the calculated column's name (the name
    /// the grid sorts by); the entry's "ColumnName" is the stored column the query orders by.
    /// </summary>
    public const string CalculatedSortableColumnKey = "DisplayName";
}
