/*
 * Pairs a CSS class with an aria label, sent to JavaScript as a list.
 */
namespace TELTATRO.CRUD.UI.Components.JsModules
{
    internal sealed class CommandButtonAriaLabelMapping
    {
        public string CssClass { get; set; } = null!;
        public string AriaLabel { get; set; } = null!;
    }
}
