/*
 * Exposes the library's browser helpers for file downloads, keyboard handling of row commands and
 * grid accessibility. Each method forwards its arguments to a named JavaScript function in the
 * imported helpers script. LoadJsModule from JsModule must finish first, because _module is used
 * without a null check. The script URL carries a per-build stamp as its query string.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TELTATRO.CRUD.UI.Components.JsModules
{
    /// <summary>
    /// Wrapper for the component library's shared helpers bundle
    /// (<c>B3_CRUD_UI_Components_helpers.js</c>), served under the derived
    /// <c>B3_CRUD_UI_Components</c> namespace (Razor-package-tooling naming). Parameter names
    /// match the derived source file.
    /// </summary>
    internal class ComponentHelpersJsModule : JsModule
    {
        private const string ScriptPath = "./_content/B3.CRUD.UI.Components/B3_CRUD_UI_Components_helpers.js";

        /// <summary>
        /// Identity of this assembly build, taken from the module version id.
        /// Appended to the script URL so browsers load the shipped helpers after a
        /// package upgrade instead of a cached copy.
        /// </summary>
        private static readonly string PackageStamp = typeof(ComponentHelpersJsModule)
            .Module.ModuleVersionId.ToString("N");

        /// <summary>
        /// The stamp is the module version GUID in "N" format, 32 hex digits without hyphens,
        /// computed once per process; a new build gets a new GUID and therefore a new URL.
        /// </summary>
        public override string ModulePath => BuildModulePath(PackageStamp);

        /// <summary>
        /// The stamp is escaped for use in a query string, so a stamp of "a b" would give
        /// "...helpers.js?v=a%20b".
        /// </summary>
        internal static string BuildModulePath(string packageStamp) =>
            ScriptPath + "?v=" + Uri.EscapeDataString(packageStamp);

        public ComponentHelpersJsModule(IJSRuntime jsRuntime) : base(jsRuntime) { }

        /// <summary>
        /// Both arguments are passed to the browser function unchanged.
        /// </summary>
        public async ValueTask TriggerFileDownload(string fileName, string relativeFileURL)
        {
            await _module.InvokeVoidAsync(
                "B3_CRUD_UI_Components_triggerFileDownload",
                fileName,
                relativeFileURL);
        }

        public async ValueTask EnableCommandKeyboard(ElementReference gridElement)
        {
            await _module.InvokeVoidAsync(
                "B3_CRUD_UI_Components_enableCommandKeyboard",
                gridElement);
        }

        /// <summary>
        /// Annotates a rendered grid for assistive technology: an aria-label on the grid,
        /// a column header that Syncfusion left unlabelled, and former place-holder headings
        /// converted to actual grid headers (see helpers.js).
        /// totalDataRows is the update-in-place count; when non-negative, the live aria-label
        /// is restated after that update so a still-focused grid announces its new size.
        /// </summary>
        public async ValueTask SetGridAccessibility(
            ElementReference wrapperElement,
            int totalDataRows = -1)
        {
            // totalDataRows is sent even when it holds the default of -1.
            await _module.InvokeVoidAsync(
                "B3_CRUD_UI_Components_setGridAccessibility",
                wrapperElement,
                totalDataRows);
        }

        /// <summary>
        /// Cannot-be-walked-away-from labels for row command buttons, keyed on their css
        /// class (helpers.js long-form rationale). The dictionary carries the rendered
        /// rows in order; rows absent from it belong to another data source's own bridge.
        /// </summary>
        public async ValueTask SetCommandAriaLabels(
            ElementReference gridElement,
            IEnumerable<CommandButtonAriaLabelMapping> mappings)
        {
            // JS interop serializes the mappings as an array of objects carrying each mapping's
            // property values; an empty sequence arrives as an empty array.
            await _module.InvokeVoidAsync(
                "B3_CRUD_UI_Components_setCommandAriaLabels",
                gridElement,
                mappings);
        }
    }

    /// <summary>Class-matched label for one row command (short form in helpers.js).</summary>
    internal sealed class CommandButtonAriaLabelMapping
    {
        /// <summary>
        /// All three values are optional and reach the script as they are, nulls included.
        /// </summary>
        public string? CssClass { get; set; }
        public string? AriaLabel { get; set; }
        public string? RowLabelAttribute { get; set; }
    }
}
