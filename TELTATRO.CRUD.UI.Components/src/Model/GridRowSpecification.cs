/*
 * Carries optional per-row delegates for a CSS class and an element ID; ApplyTo runs them against
 * one rendered row's CellDOM.
 */
using Syncfusion.Blazor.Grids;

namespace TELTATRO.CRUD.UI.Components.Model;

public class GridRowSpecification
{
    /// <summary>
    /// Delegate that derives a CSS class (or space-separated classes) from a row's data.
    /// Return null/empty to leave the class untouched. B3.CRUD applies no meaning to the
    /// returned value - rule modeling and class semantics belong to the consuming app.
    /// </summary>
    public Func<IDictionary<string, object?>, string?>? CssClassForRow { get; set; }

    /// <summary>
    /// Delegate that derives an HTML element ID from a row's data.
    /// Return null/empty to leave the attribute untouched.
    /// </summary>
    public Func<IDictionary<string, object?>, string?>? ElementIDForRow { get; set; }

    // Invoked once per row; a throwing delegate is reported through onFailure and the
    // row is rendered without that row-level value.
    internal static void ApplyTo(GridRowSpecification? specification,
        IDictionary<string, object?>? rowData,
        CellDOM row,
        Action<Exception> onFailure)
    {
        // If the specification, the row data or the row is missing, the call does nothing and
        // neither delegate runs.
        if (specification is null || rowData is null || row is null)
        {
            return;
        }

        try
        {
            string? cssClass = specification.CssClassForRow?.Invoke(rowData);
            if (!string.IsNullOrWhiteSpace(cssClass))
            {
                // A null separator array splits on whitespace, so "warn  late" adds the classes
                // "warn" and "late"; empty entries are dropped.
                row.AddClass(cssClass.Split((char[]?)null,
                    StringSplitOptions.RemoveEmptyEntries));
            }
        }
        catch (Exception ex)
        {
            onFailure(ex);
        }

        // Separate try blocks keep a failing class delegate from stopping the ID delegate, and the
        // reverse; onFailure is called once for each failure.
        try
        {
            string? elementId = specification.ElementIDForRow?.Invoke(rowData);
            if (!string.IsNullOrWhiteSpace(elementId))
            {
                // Whitespace-only IDs are skipped and other IDs are trimmed, so " row-7 " sets the
                // id to "row-7".
                row.SetAttribute(new Dictionary<string, object> { ["id"] = elementId.Trim() });
            }
        }
        catch (Exception ex)
        {
            onFailure(ex);
        }
    }
}
