/*
 * Wraps a column's custom template specification as a per-row render fragment: the row is read as
 * an ExpandoObject, and TemplateFunc receives the column name, that column's value and the row. A
 * null specification returns null.
 */
using TELTATRO.CRUD.UI.Components.Model;
using TELTATRO.Data.Core.Dictionaries;
using Microsoft.AspNetCore.Components;
using System.Dynamic;

namespace TELTATRO.CRUD.UI.Components.GridCells;

public static class GridCellTemplate
{
    public static RenderFragment<object>? Create(GridColumnTemplateSpecification? spec, string columnName)
    {
        if (spec is null)
        {
            return null;
        }

        return context => spec.TemplateFunc((columnName, SafeDictionaryValues.GetSafeObjectValue(context as ExpandoObject, columnName), context as ExpandoObject));
    }
}
