// Stand-in for Syncfusion Blazor (not served), written from 006's callers (DataGrid.Render.cs,
// CustomDataGridAdaptor.cs): the data manager a grid reads through, and the request it sends.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Syncfusion.Blazor.Data;
using Syncfusion.Blazor.Grids;

namespace Syncfusion.Blazor;

/// <summary>How a data manager gets its data. Only a custom adaptor (a DataAdaptor child) is supported.</summary>
public enum Adaptors
{
    CustomAdaptor
}

/// <summary>
/// Placed inside a grid (as SfDataManager); the DataAdaptor component placed inside it does the
/// reads and writes. Renders nothing of its own.
/// </summary>
public class DataManager : ComponentBase, IDisposable
{
    [Parameter] public Adaptors Adaptor { get; set; } = Adaptors.CustomAdaptor;
    [Parameter] public RenderFragment? ChildContent { get; set; }

    [CascadingParameter] internal IGridParent? Grid { get; set; }

    /// <summary>The DataAdaptor rendered inside this manager, once it has been rendered.</summary>
    internal DataAdaptor? AdaptorInstance { get; set; }

    protected override void OnParametersSet() => Grid?.Update(this);

    internal void SetAdaptor(DataAdaptor? adaptor)
    {
        AdaptorInstance = adaptor;
        Grid?.Update(this);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<DataManager>>(0);
        builder.AddAttribute(1, "Value", this);
        builder.AddAttribute(2, "IsFixed", true);
        builder.AddAttribute(3, "ChildContent", ChildContent);
        builder.CloseComponent();
    }

    public void Dispose() => Grid?.Remove(this);
}

/// <summary>What a grid asks its adaptor for: one page, sorted, filtered, searched and grouped.</summary>
public class DataManagerRequest
{
    public int Skip { get; set; }

    /// <summary>0 means all rows.</summary>
    public int Take { get; set; }

    /// <summary>
    /// The sort columns, lowest priority first: the primary sort column is the last entry (readers
    /// reverse the list to get ORDER BY order).
    /// </summary>
    public List<Sort>? Sorted { get; set; }

    /// <summary>One entry holding the column filters as its predicates (all must hold).</summary>
    public List<WhereFilter>? Where { get; set; }

    public List<SearchFilter>? Search { get; set; }

    /// <summary>The grouped field names, or null when not grouped.</summary>
    public List<string>? Group { get; set; }

    public List<Aggregate>? Aggregates { get; set; }

    /// <summary>Field name to .NET format string applied to group keys.</summary>
    public IDictionary<string, string>? GroupByFormatter { get; set; }

    public bool LazyLoad { get; set; }
    public bool LazyExpandAllGroup { get; set; }

    /// <summary>True when the reader wants a DataResult (rows and total count) back.</summary>
    public bool RequiresCounts { get; set; }
}
