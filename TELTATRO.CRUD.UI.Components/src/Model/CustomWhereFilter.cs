/*
 * Extends Syncfusion's WhereFilter with a Type and a nested filter list.
 */
using Syncfusion.Blazor.Data;

namespace TELTATRO.CRUD.UI.Components.Model;

public class CustomWhereFilter : WhereFilter
{
    public Type Type { get; set; } = null!;

    public List<CustomWhereFilter> CustomPredicates { get; set; } = [];
}
