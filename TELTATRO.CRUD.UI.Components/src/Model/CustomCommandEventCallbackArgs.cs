/*
 * Carries a row identifier of a caller-chosen type plus its dynamic row data.
 */
using System.Dynamic;

namespace TELTATRO.CRUD.UI.Components.Model;

public sealed class CustomCommandEventCallbackArgs<TDataListIdentifierType>
{
    public required TDataListIdentifierType ID { get; set; }

    public required ExpandoObject RowData { get; set; }
}
