// Stand-in for Syncfusion Blazor (not served), written from 006's callers (DataGrid.RowStateAndToolbar.cs,
// DataGrid.ToolbarClick.cs, DataGrid.Render.cs): toolbar items, a sidebar and tabs.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.Navigations;

public enum ItemAlign
{
    Left,
    Right
}

/// <summary>A toolbar button (a grid's Toolbar list takes these next to built-in item names).</summary>
public class ItemModel
{
    public string? Id { get; set; }
    public string? Text { get; set; }
    public string? PrefixIcon { get; set; }
    public string? CssClass { get; set; }
    public string? TooltipText { get; set; }
    public ItemAlign Align { get; set; }
}

/// <summary>A toolbar click: the clicked item, and Name, its Id (or its Text when it has no Id).</summary>
public class ClickEventArgs
{
    public ItemModel Item { get; set; } = new();
    public string? Name { get; set; }
}

public enum SidebarPosition
{
    Left,
    Right
}

/// <summary>How the open sidebar sits beside the page: Over lays it on top.</summary>
public enum SidebarType
{
    Over
}

/// <summary>
/// Wraps its child content in an &lt;aside&gt; at the left or right edge, shown while IsOpen. With
/// ShowBackdrop a click on the backdrop closes it and raises IsOpenChanged(false). Target is accepted
/// but not used: the sidebar is fixed to the window.
/// </summary>
public class SfSidebar : ComponentBase
{
    [Parameter] public string? ID { get; set; }
    [Parameter] public string? Target { get; set; }
    [Parameter] public SidebarPosition Position { get; set; }
    [Parameter] public SidebarType Type { get; set; }
    [Parameter] public bool ShowBackdrop { get; set; }
    [Parameter] public bool IsOpen { get; set; }
    [Parameter] public EventCallback<bool> IsOpenChanged { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    private async Task CloseAsync()
    {
        IsOpen = false;
        await IsOpenChanged.InvokeAsync(false);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (IsOpen && ShowBackdrop)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "e-sidebar-overlay");
            builder.AddAttribute(2, "style", "position:fixed;inset:0;background:rgba(0,0,0,.3);z-index:1000");
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
            builder.CloseElement();
        }
        var side = Position == SidebarPosition.Right ? "right" : "left";
        builder.OpenElement(4, "aside");
        builder.AddAttribute(5, "id", ID);
        builder.AddAttribute(6, "class", $"e-sidebar e-{side} e-over{(IsOpen ? " e-open" : " e-close")}");
        builder.AddAttribute(7, "style", $"position:fixed;top:0;bottom:0;{side}:0;z-index:1001;background:#fff;overflow:auto;"
            + (IsOpen ? "" : "display:none"));
        builder.AddContent(8, ChildContent);
        builder.CloseElement();
    }
}

/// <summary>When a tab's content is created: Demand creates it when the tab is selected.</summary>
public enum ContentLoad
{
    Demand
}

/// <summary>
/// Wraps its TabItems in a &lt;div&gt;. Every tab shows its header as a button; only the selected tab
/// (the first, until another header is clicked) renders its content.
/// </summary>
public class SfTab : ComponentBase
{
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public ContentLoad LoadOn { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    internal List<TabItem> Items { get; } = new();
    internal TabItem? Selected { get; private set; }

    internal void Add(TabItem item)
    {
        Items.Add(item);
        Selected ??= item;
        StateHasChanged();
    }

    internal void Remove(TabItem item)
    {
        Items.Remove(item);
        if (ReferenceEquals(Selected, item))
        {
            Selected = Items.FirstOrDefault();
        }
    }

    internal void Select(TabItem item)
    {
        Selected = item;
        StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", $"e-tab {CssClass}".Trim());
        builder.OpenComponent<CascadingValue<SfTab>>(2);
        builder.AddAttribute(3, "Value", this);
        builder.AddAttribute(4, "IsFixed", true);
        builder.AddAttribute(5, "ChildContent", ChildContent);
        builder.CloseComponent();
        builder.CloseElement();
    }
}

/// <summary>Wraps the TabItem children.</summary>
public class TabItems : ComponentBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "e-tab-items");
        builder.AddContent(2, ChildContent);
        builder.CloseElement();
    }
}

/// <summary>One tab: a header button, and its content while it is the selected tab.</summary>
public class TabItem : ComponentBase, IDisposable
{
    [CascadingParameter] private SfTab? Tab { get; set; }
    [Parameter] public RenderFragment? HeaderTemplate { get; set; }
    [Parameter] public RenderFragment? ContentTemplate { get; set; }

    protected override void OnInitialized() => Tab?.Add(this);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var isSelected = Tab == null || ReferenceEquals(Tab.Selected, this);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "role", "tab");
        builder.AddAttribute(3, "class", isSelected ? "e-tab-header e-active" : "e-tab-header");
        builder.AddAttribute(4, "aria-selected", isSelected ? "true" : "false");
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Tab?.Select(this)));
        builder.AddContent(6, HeaderTemplate);
        builder.CloseElement();
        if (isSelected)
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "role", "tabpanel");
            builder.AddAttribute(9, "class", "e-content");
            builder.AddContent(10, ContentTemplate);
            builder.CloseElement();
        }
    }

    public void Dispose() => Tab?.Remove(this);
}
