namespace TELTATRO.CRUD.UI.Components.Model;
/// <summary>
/// Represents the drag and drop specifications for rows in a grid.
/// </summary>
public sealed class GridRowsDragAndDropSpecification
{
    /// <summary>
    /// Gets the name of the database column used to track row order numbers.
    /// </summary>
    public string RowOrderNumberColumnName { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="GridRowsDragAndDropSpecification"/>
    /// class with the specified row order number database column name.
    /// </summary>
    /// <param name="rowOrderNumberColumnName">The name of the database column used to track row order numbers.</param>
    public GridRowsDragAndDropSpecification(string rowOrderNumberColumnName)
    {
        RowOrderNumberColumnName = rowOrderNumberColumnName;
    }
}
