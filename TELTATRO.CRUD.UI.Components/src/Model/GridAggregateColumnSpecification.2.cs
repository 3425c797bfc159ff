using Microsoft.AspNetCore.Components;
using Syncfusion.Blazor.Grids;

namespace TELTATRO.CRUD.UI.Components.Model;

public class GridAggregateColumnSpecification
{
    /// <summary>
    /// The name of the column that this specification is for.
    /// </summary>
    public string ColumnName { get; }
    /// <summary>
    /// The type of aggregation that should be performed on this column. Cannot be changed after construction.
    /// </summary>
    public AggregateType AggregateType { get; }
    /// <summary>
    /// The template that should be used to display the aggregation result for this column.
    /// </summary>
    public Func<object, RenderFragment>? TemplateFunc { get; }
    /// <summary>
    /// The format that should be used to display the aggregation result for this column.
    /// </summary>
    public string? Format { get; }

    public GridAggregateColumnSpecification(
        string columnName,
        AggregateType aggregateType,
        Func<object, RenderFragment>? templateFunc = null,
        string? format = null)
    {
        ColumnName = columnName;
        AggregateType = aggregateType;
        TemplateFunc = templateFunc;
        Format = format;
    }
}
