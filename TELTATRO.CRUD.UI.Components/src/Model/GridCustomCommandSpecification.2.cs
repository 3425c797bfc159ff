/*
 * Describes a custom per-row grid command: a required identifier, a callback, and display text,
 * CSS and tooltip. Optional async predicates take a row as a column-to-value dictionary and decide
 * whether the command is visible and enabled.
 */
using TELTATRO.Common.OtherExtensions;
using TELTATRO.CRUD.UI.Components.JsModules;
using Microsoft.AspNetCore.Components;

namespace TELTATRO.CRUD.UI.Components.Model;

public class GridCustomCommandSpecification<TDataListIdentifierType>
{
    public string ID { get; }
    public EventCallback<CustomCommandEventCallbackArgs<TDataListIdentifierType>> CustomCommandEventCallback { get; set; }
    public string? CommandText { get; set; }
    public string? CommandButtonCSS { get; set; }
    public string? CommandIconCSS { get; set; }
    public string? TooltipText { get; set; }
    public Func<IDictionary<string, object>, Task<bool>>? IsVisibleForRow { get; set; }
    public Func<IDictionary<string, object>, Task<bool>>? IsEnabledForRow { get; set; }

    public GridCustomCommandSpecification(string id)
    {
        // Throws when the IsNullOrWhiteSpace extension flags the ID.
        if (id.IsNullOrWhiteSpace())
        {
            throw new ArgumentException($"{id} is null or empty", nameof(id));
        }

        ID = id;
    }
}
