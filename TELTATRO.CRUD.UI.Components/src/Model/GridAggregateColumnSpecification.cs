/*
 * Immutable description of one footer aggregate: the column, the Syncfusion AggregateType, an
 * optional template function and an optional format string. All values are set once in the
 * constructor and none is checked, so the consumer must cope with an empty column name or absent
 * template.
 */
using Microsoft.AspNetCore.Components;
using Syncfusion.Blazor.Grids;

namespace TELTATRO.CRUD.UI.Components.Model
{
    /// <summary>
    /// Allows defining an aggregate to be shown in the footer row of a grid
    /// </summary>
    public class GridAggregateColumnSpecification
    {
        public string ColumnName { get; }

        /// <summary>
        /// Aggregate name: makes sum, count, average calculations, etc. when specified.
        /// </summary>
        public AggregateType AggregateType { get; }

        /// <summary>
        /// A method that returns user controls to be displayed.
        /// </summary>
        public Func<object, RenderFragment>? TemplateFunc { get; }

        /// <summary>
        /// Null when no format was given.
        /// </summary>
        public string? Format { get; }

        /// <param name="columnName">Column to aggregate</param>
        /// <param name="aggregateType">Type of aggregation to perform</param>
        /// <param name="templateFunc">A method that returns user controls to be displayed.</param>
        /// <param name="format">How to format the value returned as the aggregate. Common values: Count -> {0} , Sum, Total, Average, Maximum, Minimum -> {0:C2} , Custom</param>
        public GridAggregateColumnSpecification(
            string columnName,
            AggregateType aggregateType,
            Func<object, RenderFragment>? templateFunc = null,
            string? format = null)
        {
            // Arguments are stored exactly as passed; an empty column name or a null template is
            // accepted here.
            ColumnName = columnName;
            AggregateType = aggregateType;
            TemplateFunc = templateFunc;
            Format = format;
        }

    }
}
