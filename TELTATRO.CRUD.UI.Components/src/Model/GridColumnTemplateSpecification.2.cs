using Microsoft.AspNetCore.Components;

namespace TELTATRO.CRUD.UI.Components.Model;

/// <summary>
/// Encapsulates a request to template a specific grid column. The first argument to the TemplateFunc
/// is always the value for the current cell. The optional second argument is the current data row in
/// expando form (i.e., a Dynamic Expando object).
/// </summary>
public class GridColumnTemplateSpecification
{
    /// <summary>
    /// The name of the column for which the template will be applied.
    /// </summary>
    public string ColumnName { get; }
    /// <summary>
    /// The template that will be applied to the column. The first argument is always the cell value,
    /// then the current row in expando form (i.e., a Dynamic Expando object).
    /// </summary>
    public Func<(string ColumnName, object? CellValue, System.Dynamic.ExpandoObject? DataRowExpando), RenderFragment> TemplateFunc { get; }

    public GridColumnTemplateSpecification(string columnName, Func<(string ColumnName, object? CellValue, System.Dynamic.ExpandoObject? DataRowExpando), RenderFragment> templateFunc)
    {
        ColumnName = columnName;
        TemplateFunc = templateFunc;
    }
}
