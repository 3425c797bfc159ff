/*
 * Binds a column name to a function that builds that column's cell content. The function receives
 * the column name, the cell value, which may be null, and the whole row as an ExpandoObject, and
 * returns the RenderFragment to draw. Both values are stored unchecked.
 */
using Microsoft.AspNetCore.Components;
using System.Dynamic;

namespace TELTATRO.CRUD.UI.Components.Model
{
    /// <summary>
    /// Allows defining templates for rendering columns
    /// </summary>
    public class GridColumnTemplateSpecification 
    {
        public string ColumnName { get; }

        /// <summary>
        /// A method that returns user controls to be displayed. 
        /// </summary>
        ///<param name="Item1">The column name</param>
        ///<param name="Item2">The expected data type of this column</param>
        ///<param name="Item3">All values for the current row are available in this parameter</param>
        ///<returns>A RenderFragment to be displayed inside a td, representing the column</returns>
        public Func<(string ColumnName, dynamic? ColumnData, ExpandoObject RawRowData), RenderFragment> TemplateFunc { get; }

        public GridColumnTemplateSpecification(string columnName,
            Func<(string ColumnName, dynamic? ColumnData, ExpandoObject RawRowData), RenderFragment> templateFunc)
        {
            ColumnName = columnName;
            TemplateFunc = templateFunc;
        }

    }
}
