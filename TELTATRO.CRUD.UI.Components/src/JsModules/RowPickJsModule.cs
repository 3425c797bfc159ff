/*
 * Attaches and detaches the row-pick key listener on a grid wrapper element. It hands the script a
 * DotNetObjectReference to the owning DataGridInMemory so the script can call back into .NET. The
 * module must be loaded first, because _module is used unchecked.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System.Threading.Tasks;

namespace TELTATRO.CRUD.UI.Components.JsModules;

/// <summary>
/// Wrapper for the Edit-flyout opening-key listener (B3_CRUD_UI_Components_rowpick.js).
/// Parameter names and function paths mirror the derived source file, per the
/// Razor-package-tooling naming convention.
/// </summary>
internal class RowPickJsModule : JsModule
{
    public const string AttachFunction = "B3_CRUD_UI_Components_attachPickKeys";
    public const string DetachFunction = "B3_CRUD_UI_Components_detachPickKeys";

    public override string ModulePath => "./_content/B3.CRUD.UI.Components/B3_CRUD_UI_Components_rowpick.js";

    public RowPickJsModule(IJSRuntime jsRuntime) : base(jsRuntime) { }

    public async ValueTask AttachPickKeys(ElementReference gridWrapper,
        DotNetObjectReference<DataGridInMemory> target)
    {
        await _module.InvokeVoidAsync(AttachFunction, gridWrapper, target);
    }

    public async ValueTask DetachPickKeys(ElementReference gridWrapper)
    {
        await _module.InvokeVoidAsync(DetachFunction, gridWrapper);
    }
}
