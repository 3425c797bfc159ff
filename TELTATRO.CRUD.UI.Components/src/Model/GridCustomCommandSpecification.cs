/*
 * Describes one custom command button for grid rows, keyed by an ID. Its appearance comes from the
 * text, button CSS, icon CSS and tooltip. Per-row delegates receive the row's column values by
 * name and decide visibility, enablement and an accessible label, the first two asynchronously.
 * Clicks are reported through CustomCommandEventCallback, typed by TDataListIdentifierType.
 */
namespace TELTATRO.CRUD.UI.Components.Model
{
    using TELTATRO.Common.OtherExtensions;
    using Microsoft.AspNetCore.Components;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// Generic version is used to associate command processing with an object that is an internal identifier
    /// </summary>
    public class GridCustomCommandSpecification<TDataListIdentifierType>
    {
        /// <summary>
        /// ID for this command, used to disambiguate processing when multiple commands are specified for a grid
        /// </summary>
        public string ID { get; }

        /// <summary>
        /// Command is represented with a text string and can use any CSS or Font-Awesome classes
        /// </summary>
        public string? CommandText { get; set; }

        public string? CommandButtonCSS { get; set; }
        public string? CommandIconCSS { get; set; }

        public string? TooltipText { get; set; }

        public EventCallback<CustomCommandEventCallbackArgs<TDataListIdentifierType>> CustomCommandEventCallback { get; set; }

        /// <summary>
        /// Optional per-row check deciding whether the command is shown for that row
        /// </summary>
        public Func<IDictionary<string, object?>, Task<bool>>? IsVisibleForRow { get; set; }

        /// <summary>
        /// Optional per-row check deciding whether the command is enabled for that row
        /// </summary>
        public Func<IDictionary<string, object?>, Task<bool>>? IsEnabledForRow { get; set; }

        /// <summary>
        /// Optional per-row accessible label for the command button
        /// </summary>
        public Func<IDictionary<string, object?>, string?>? AccessibleLabelForRow { get; set; }

        public GridCustomCommandSpecification(string id)
        {
            // Null, empty and whitespace IDs throw ArgumentException; the ID is the only required
            // member, and every other member is optional.
            if (id.IsNullOrWhiteSpace())
            {
                throw new ArgumentException($"{id} is null or empty", nameof(id));
            }

            this.ID = id;
        }
    }
}
