// Stand-in for Syncfusion Blazor (not served), written from 006's callers (CustomDataGridAdaptor.cs,
// DataGrid.Render.cs, CustomWhereFilter.cs): the adaptor base, its query types and its result.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Collections;

namespace Syncfusion.Blazor.Data;

/// <summary>The tag placed inside a grid: &lt;SfDataManager Adaptor="Adaptors.CustomAdaptor"&gt;.</summary>
public class SfDataManager : DataManager
{
}

/// <summary>
/// A component placed inside SfDataManager; the grid calls its methods to read and change data.
/// Subclasses override ReadAsync and, as needed, the write methods.
/// </summary>
public abstract class DataAdaptor : ComponentBase, IDisposable
{
    [CascadingParameter] private DataManager? Manager { get; set; }

    private DataManager? _registeredWith;

    public override async Task SetParametersAsync(ParameterView parameters)
    {
        await base.SetParametersAsync(parameters);
        if (Manager != null && !ReferenceEquals(_registeredWith, Manager))
        {
            _registeredWith = Manager;
            Manager.SetAdaptor(this);
        }
    }

    /// <summary>
    /// Returns a DataResult (rows and total count) when dm.RequiresCounts is true, otherwise the
    /// rows as an IEnumerable.
    /// </summary>
    public abstract Task<object> ReadAsync(DataManagerRequest dm, string key = null);

    /// <summary>The base adaptor has no store: it keeps nothing and hands the record back.</summary>
    public virtual Task<object> InsertAsync(DataManager dataManager, object data, string key)
        => Task.FromResult(data);

    /// <summary>
    /// data is the primary key value of the row to remove. The base adaptor has no store: it removes
    /// nothing and hands the key back.
    /// </summary>
    public virtual Task<object> RemoveAsync(DataManager dataManager, object data, string keyField, string key)
        => Task.FromResult(data);

    /// <summary>The base adaptor has no store: it keeps nothing and hands the record back.</summary>
    public virtual Task<object> UpdateAsync(DataManager dataManager, object data, string keyField, string key)
        => Task.FromResult(data);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Renders nothing.
    }

    public void Dispose()
    {
        if (_registeredWith != null && ReferenceEquals(_registeredWith.AdaptorInstance, this))
        {
            _registeredWith.SetAdaptor(null);
        }
    }
}

/// <summary>Rows of one read and the number of rows that match the request without paging.</summary>
public class DataResult
{
    public IEnumerable Result { get; set; } = Array.Empty<object>();
    public int Count { get; set; }

    /// <summary>Keyed "Field - type" (type in lower case), as DataUtil.PerformAggregation writes them.</summary>
    public IDictionary<string, object>? Aggregates { get; set; }
}

/// <summary>
/// A filter. A complex filter (IsComplex) joins its predicates with Condition ("and"/"or"); a simple
/// one tests Field with Operator ("contains", "equal", "notequal", "startswith", "endswith",
/// "greaterthan", "greaterthanorequal", "lessthan", "lessthanorequal") against value.
/// </summary>
public class WhereFilter
{
    public string? Field { get; set; }
    public string? Operator { get; set; }
    public object? value { get; set; }
    public string? Condition { get; set; }
    public bool IsComplex { get; set; }
    public bool IgnoreCase { get; set; } = true;
    public List<WhereFilter> predicates { get; set; } = new();
}

/// <summary>One sort column: Direction is "ascending" or "descending".</summary>
public class Sort
{
    public string? Name { get; set; }
    public string Direction { get; set; } = "ascending";
}

/// <summary>A search for Key in any of Fields.</summary>
public class SearchFilter
{
    public List<string> Fields { get; set; } = new();
    public string? Key { get; set; }
    public string Operator { get; set; } = "contains";
    public bool IgnoreCase { get; set; } = true;
}

/// <summary>An aggregate to compute: Type is "Sum", "Average", "Min", "Max", "Count", "TrueCount" or "FalseCount".</summary>
public class Aggregate
{
    public string? Field { get; set; }
    public string? Type { get; set; }
}
