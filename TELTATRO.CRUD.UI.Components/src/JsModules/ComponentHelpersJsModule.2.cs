/*
 * Wraps a JavaScript module served from the library's static content path and forwards two calls
 * to its exported functions, one starting a file download and one setting aria labels on a grid's
 * command buttons.
 */
using Microsoft.JSInterop;

namespace TELTATRO.CRUD.UI.Components.JsModules
{
    internal class ComponentHelpersJsModule : JsModule
    {
        public override string ModulePath => "./_content/TELTATRO.CRUD.UI.Components/B3_CRUD_UI_Components_helpers.js";

        public ComponentHelpersJsModule(Microsoft.JSInterop.IJSRuntime jsRuntime) : base(jsRuntime) { }

        /// <summary>
        /// LoadJsModule must finish first, because until then the module reference is null.
        /// </summary>
        public async ValueTask TriggerFileDownload(string fileName, string relativeFileURL)
        {
            await _module.InvokeVoidAsync("B3_CRUD_UI_Components_triggerFileDownload", fileName, relativeFileURL);
        }

        public async ValueTask SetCommandAriaLabels(string gridElementID, IEnumerable<CommandButtonAriaLabelMapping> mappings)
        {
            await _module.InvokeVoidAsync("B3_CRUD_UI_Components_setCommandAriaLabels", gridElementID, mappings);
        }
    }
}
