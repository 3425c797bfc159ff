/*
 * Names the column that holds each row's order number for drag-and-drop reordering; the name is
 * stored unchecked.
 */
namespace TELTATRO.CRUD.UI.Components.Model
{
    public sealed class GridRowsDragAndDropSpecification
    {
        public string RowOrderNumberColumnName { get; }

        public GridRowsDragAndDropSpecification(string rowOrderNumberColumnName)
        {
            RowOrderNumberColumnName = rowOrderNumberColumnName;
        }
    }
}
