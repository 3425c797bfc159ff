/*
 * Builds a link cell's fragment by reading the column's text and the row's address from the
 * specification, then rendering either plain text or a marked anchor, followed by any per-row
 * trailing content.
 */
using TELTATRO.CRUD.UI.Components.Model;
using TELTATRO.Data.Core.Dictionaries;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Dynamic;

namespace TELTATRO.CRUD.UI.Components.GridCells;

/// <summary>
/// Renders a grid cell whose displayed value is an anchor. The href is built at render time from the row data
/// using the supplied <see cref="RecordLinkSpecification"/>.
/// </summary>
/// <remarks>
/// The anchor carries a data-record-link marker and stops propagation of keydown events, so that keyboard
/// activation of the link does not reach the grid.
/// </remarks>
public static class GridRecordLinkCell
{
    public const string LinkMarkerAttribute = "data-record-link";

    /// <summary>
    /// Renders a link for one data row. Renders plain text when the link cannot be built (no address could be
    /// built, or there is no displayed text).
    /// </summary>
    public static RenderFragment<object> Create(RecordLinkSpecification specification, string columnName) =>
        context => (RenderTreeBuilder builder) =>
        {
            var expandoRow = context as ExpandoObject;
            var displayedText = SafeDictionaryValues.GetSafeStringValue(expandoRow as IDictionary<string, object?>, columnName);
            // GetAddress receives null when the context is not an ExpandoObject.
            var href = specification.GetAddress(expandoRow);

            if (string.IsNullOrEmpty(href) || string.IsNullOrEmpty(displayedText))
            {
                // Sequence 0 is used only in this branch and the anchor uses 1 to 7, so each
                // branch keeps stable sequence numbers across renders.
                builder.AddContent(0, displayedText);
            }
            else
            {
                builder.OpenElement(1, "a");
                builder.AddAttribute(2, "class", specification.LinkCssClass);
                builder.AddAttribute(3, "href", href);
                builder.AddAttribute(4, LinkMarkerAttribute, "true");
                builder.AddEventStopPropagationAttribute(5, "onkeydown", true);
                // The hover text is the same as the displayed text.
                builder.AddAttribute(6, "title", displayedText);
                builder.AddContent(7, displayedText);
                builder.CloseElement();
            }

            // Trailing content is asked for only for ExpandoObject rows that have a callback, and
            // is rendered after either branch; a null result adds nothing.
            var trailingContent = expandoRow is null ? null : specification.TrailingContentForRow?.Invoke(expandoRow);
            if (trailingContent is null)
            {
                return;
            }

            // The region gives the trailing content its own sequence numbering, so its numbers
            // cannot collide with 0 to 7.
            builder.OpenRegion(8);
            trailingContent(builder);
            builder.CloseRegion();
        };
}
