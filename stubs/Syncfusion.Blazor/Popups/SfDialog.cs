// Stand-in for Syncfusion Blazor (not served), written from 006's callers (DataGrid.Render.cs,
// OneRecord.razor, AddEditFieldValueDialog.razor, DataGrid.cs): a dialog and a tooltip.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.Popups;

/// <summary>
/// A dialog that renders its child content (DialogTemplates, DialogButtons, or plain markup) inside
/// a &lt;div role="dialog"&gt; only while it is shown, with a backdrop when IsModal. It renders in
/// place: Target is accepted but not used. Shown state follows Visible when the parent passes a new
/// value, and ShowAsync/HideAsync in between; a hide raises DialogEvents.Closed and VisibleChanged.
/// </summary>
public class SfDialog : ComponentBase
{
    [Parameter] public string? ID { get; set; }
    [Parameter] public string? Target { get; set; }
    [Parameter] public string? Width { get; set; }
    [Parameter] public string? Height { get; set; }
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public bool IsModal { get; set; }
    [Parameter] public bool ShowCloseIcon { get; set; }
    [Parameter] public bool Visible { get; set; } = true;
    [Parameter] public EventCallback<bool> VisibleChanged { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    private bool _shown;
    private bool? _lastVisibleParameter;
    private bool _initialized;

    internal DialogEvents? Events { get; set; }

    public override async Task SetParametersAsync(ParameterView parameters)
    {
        await base.SetParametersAsync(parameters);
        // A parent that passes the same Visible again (for example the constant false) does not
        // undo a ShowAsync; only a changed value is taken.
        if (_lastVisibleParameter != Visible)
        {
            _lastVisibleParameter = Visible;
            if (_shown && !Visible)
            {
                await RaiseClosedAsync();
            }
            _shown = Visible;
        }
    }

    protected override void OnInitialized() => _initialized = true;

    public async Task ShowAsync()
    {
        if (_shown)
        {
            return;
        }
        _shown = true;
        await VisibleChanged.InvokeAsync(true);
        Rerender();
    }

    public async Task HideAsync()
    {
        if (!_shown)
        {
            return;
        }
        _shown = false;
        await RaiseClosedAsync();
        await VisibleChanged.InvokeAsync(false);
        Rerender();
    }

    private Task RaiseClosedAsync() => Events?.Closed.InvokeAsync(new CloseEventArgs()) ?? Task.CompletedTask;

    // A dialog created with new() and not rendered has nothing to re-render.
    private void Rerender()
    {
        if (_initialized)
        {
            StateHasChanged();
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!_shown)
        {
            return;
        }
        if (IsModal)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "e-dlg-overlay");
            builder.AddAttribute(2, "style", "position:fixed;inset:0;background:rgba(0,0,0,.3);z-index:1000");
            builder.CloseElement();
        }
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "id", ID);
        builder.AddAttribute(5, "role", "dialog");
        builder.AddAttribute(6, "aria-modal", IsModal ? "true" : null);
        builder.AddAttribute(7, "class", $"e-dialog {CssClass}".Trim());
        builder.AddAttribute(8, "style", $"position:fixed;top:10%;left:50%;transform:translateX(-50%);z-index:1001;background:#fff;"
            + $"border:1px solid #ccc;padding:1em;width:{Width ?? "auto"};height:{Height ?? "auto"};overflow:auto");
        if (ShowCloseIcon)
        {
            builder.OpenElement(9, "button");
            builder.AddAttribute(10, "type", "button");
            builder.AddAttribute(11, "class", "e-dlg-closeicon-btn");
            builder.AddAttribute(12, "aria-label", "Close");
            builder.AddAttribute(13, "style", "float:right");
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HideAsync));
            builder.AddContent(15, "×");
            builder.CloseElement();
        }
        builder.OpenComponent<CascadingValue<SfDialog>>(16);
        builder.AddAttribute(17, "Value", this);
        builder.AddAttribute(18, "IsFixed", true);
        builder.AddAttribute(19, "ChildContent", ChildContent);
        builder.CloseComponent();
        builder.CloseElement();
    }
}

/// <summary>The dialog's header and body, rendered where this component is placed.</summary>
public class DialogTemplates : ComponentBase
{
    [Parameter] public RenderFragment? Header { get; set; }
    [Parameter] public RenderFragment? Content { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "e-dlg-header");
        builder.AddContent(2, Header);
        builder.CloseElement();
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "e-dlg-content");
        builder.AddContent(5, Content);
        builder.CloseElement();
    }
}

/// <summary>The dialog's footer holding its DialogButton children.</summary>
public class DialogButtons : ComponentBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "e-footer-content");
        builder.AddContent(2, ChildContent);
        builder.CloseElement();
    }
}

/// <summary>A footer &lt;button&gt; raising OnClick; HtmlAttributes go on the button as given.</summary>
public class DialogButton : ComponentBase
{
    [Parameter] public string? Content { get; set; }
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public bool IsPrimary { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }
    [Parameter] public Dictionary<string, object>? HtmlAttributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddMultipleAttributes(1, HtmlAttributes);
        builder.AddAttribute(2, "type", "button");
        builder.AddAttribute(3, "class", $"e-btn{(IsPrimary ? " e-primary" : "")} {CssClass}".Trim());
        builder.AddAttribute(4, "disabled", Disabled);
        builder.AddAttribute(5, "onclick", OnClick);
        builder.AddContent(6, Content);
        builder.CloseElement();
    }
}

/// <summary>Registers the dialog's event callbacks with the enclosing SfDialog; renders nothing.</summary>
public class DialogEvents : ComponentBase, IDisposable
{
    [CascadingParameter] private SfDialog? Dialog { get; set; }

    /// <summary>Raised when a shown dialog is hidden (HideAsync, the close icon, or Visible turned false).</summary>
    [Parameter] public EventCallback<CloseEventArgs> Closed { get; set; }

    protected override void OnParametersSet()
    {
        if (Dialog != null)
        {
            Dialog.Events = this;
        }
    }

    public void Dispose()
    {
        if (Dialog != null && ReferenceEquals(Dialog.Events, this))
        {
            Dialog.Events = null;
        }
    }
}

/// <summary>What the dialog's Closed event carries (nothing more than the fact).</summary>
public class CloseEventArgs
{
}

/// <summary>Open/close animations of a dialog. The stand-in does not animate.</summary>
public enum DialogEffect
{
    None,
    Fade,
    Zoom
}

/// <summary>Wraps its child content in a &lt;span&gt; whose title is Content.</summary>
public class SfTooltip : ComponentBase
{
    [Parameter] public string? Content { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "e-tooltip");
        builder.AddAttribute(2, "title", Content);
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    }
}
