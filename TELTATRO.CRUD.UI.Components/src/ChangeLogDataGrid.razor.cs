/*
 * Takes the data store name from the parent through a component parameter.
 */
namespace TELTATRO.CRUD.UI.Components
{
    public partial class ChangeLogDataGrid : ComponentBase
    {
        [Parameter]
        public string? DataStoreName { get; set; }
    }
}
