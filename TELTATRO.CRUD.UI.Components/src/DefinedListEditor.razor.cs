/*
 * Wraps a DataGrid<Guid> bound to the "DefinedList" data list and turns this component's
 * parameters into the grid's string-based column, sort, grouping, filter and default-value
 * settings, all recomputed on every render. A DefinedListType that is not blank scopes the editor.
 * In that case it filters rows to that type, drops Type from the visible columns, shows Type
 * read-only in the edit form, pre-fills it on new rows and turns grouping off. Creation fields
 * come from DefaultValues, and DateUpdated is stamped in the before-save callback. Refresh and
 * BeginAdd only reach the grid once the render has captured its reference.
 */
using TELTATRO.Common.ErrorHandling.Exceptions;
using TELTATRO.CRUD.Core;
using TELTATRO.CRUD.Core.Compliance;
using TELTATRO.CRUD.UI.Components.Events;
using TELTATRO.CRUD.UI.Components.Model;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace TELTATRO.CRUD.UI.Components;

public class DefinedListEditor
    : ComponentBase
{
    /// <summary>
    /// Shared static arrays handed to every instance's grid; EditModeButtons picks one of them by
    /// ShowGridAddButton.
    /// </summary>
    private static readonly GridEditModeButton[] _addAndEditButtons = [GridEditModeButton.Add, GridEditModeButton.Edit];
    private static readonly GridEditModeButton[] _editOnlyButtons = [GridEditModeButton.Edit];
    /// <summary>
    /// Built once when the type loads; for example, _typeColumn holds
    /// "DefinedListType(title=Type|dn=Type)".
    /// </summary>
    private static readonly string _typeColumn = ColumnSpec(nameof(IDefinedListBase.DefinedListType), "Type");
    private static readonly string _valueColumn = ColumnSpec(nameof(IDefinedListBase.DefinedListValue), "Value");
    private static readonly string _descriptionColumn = ColumnSpec(nameof(IDefinedListBase.DefinedListDescription), "Description");
    private static readonly string _defaultColumn = ColumnSpec(nameof(IDefinedListBase.DefinedListDefault), "Is Default?");
    private static readonly string _sortColumn = ColumnSpec(nameof(IDefinedListBase.DefinedListSort), "Sort Order");

    /// <summary>
    /// Each record's friendly ID is derived from the Type and Value columns together, so two rows
    /// with the same value under different types still get different IDs.
    /// </summary>
    private readonly IFriendlyIDCalculator _friendlyIDCalculator = new MultipleColumnFriendlyIDCalculator(
        new[] { nameof(IDefinedListBase.DefinedListType), nameof(IDefinedListBase.DefinedListValue) });
    /// <summary>
    /// Assigned by the reference capture in BuildRenderTree and null before the first render, which
    /// is why Refresh and BeginAdd check it.
    /// </summary>
    private DataGrid<Guid>? _grid;

    [Required]
    [Parameter] public string? DataStoreName { get; set; }

    [Parameter] public string? DefinedListType { get; set; }

    [Parameter] public string? FriendlyDataListName { get; set; }

    /// <summary>
    /// When <c>false</c>, the Add toolbar button on the underlying grid is hidden, so records
    /// may be modified but not created via the UI.
    /// </summary>
    [Parameter] public bool ShowGridAddButton { get; set; } = true;

    [Parameter] public bool ReadOnly { get; set; }

    [Parameter] public bool IncludeArchivedRecords { get; set; }

    [Parameter] public EventCallback<SimpleFriendlyException> OnException { get; set; }

    [Parameter] public EventCallback<RecordSavedEventArgs> RecordSaved { get; set; }

    /// <summary>
    /// Extra column specs appended to the grid's built-in columns. Each spec uses the
    /// Blazor-component-parameter form of <see cref="DataGridFieldParameterParser"/>:
    /// <c>"PropertyName(key=value|key=value)"</c>. Columns may be bound to any scalar property
    /// on the <c>DefinedList</c> entity (e.g. <c>DefinedListSort</c>, <c>DefinedListIconCssClass</c>),
    /// instance scalar fields (e.g. <c>IntField1</c>, <c>StringField5</c>), or metadata
    /// dictionary entries by dotted key (e.g. <c>Metadata.FriendlyName</c>, <c>Metadata.AwesomeSetting</c>).
    /// Editing is picked up automatically via the grid's edit-form.
    /// </summary>
    /// <example>
    /// AdditionalColumns="IntField1; StringField5(ro=1|dn=Friendly String 5); Metadata.FriendlyName(title=Display Name|W=250|dis=1)"
    /// </example>
    [Parameter] public string? AdditionalColumns { get; set; }

    /// <summary>
    /// Sent as CreatedBy on new rows; if a caller passes null, null goes into the defaults.
    /// </summary>
    [Parameter] public string? CreatedByUserName { get; set; } = "DefinedListEditor";

    /// <summary>
    /// A whitespace-only type counts as unscoped, so "  " shows all types.
    /// </summary>
    private bool IsScopedToType => !string.IsNullOrWhiteSpace(DefinedListType);

    /// <summary>
    /// Only a null FriendlyDataListName falls back; an empty string is passed to the grid
    /// unchanged.
    /// </summary>
    private string EffectiveFriendlyDataListName => FriendlyDataListName
        ?? (IsScopedToType ? DefinedListType! : "Defined List entries");

    private GridEditModeButton[] EditModeButtons => ShowGridAddButton ? _addAndEditButtons : _editOnlyButtons;

    /// <summary>
    /// Either groups by DefinedListType (when the editor isn't scoped to a single type)
    /// or null (no grouping when scoped — a single type means nothing useful to group on).
    /// </summary>
    private string[]? GroupColumns => IsScopedToType ? null : new[] { nameof(IDefinedListBase.DefinedListType) };

    /// <summary>
    /// Sort by Type first (when it matters), then Sort Order, then Value as a stable tie-breaker.
    /// </summary>
    private string InitialSortColumns => IsScopedToType
        ? $"{nameof(IDefinedListBase.DefinedListSort)},{nameof(IDefinedListBase.DefinedListValue)}"
        : $"{nameof(IDefinedListBase.DefinedListType)},{nameof(IDefinedListBase.DefinedListSort)},{nameof(IDefinedListBase.DefinedListValue)}";

    /// <summary>Builds a parser-format column spec. Title and data-name are the same.</summary>
    private static string ColumnSpec(string columnName, string title, bool isReadOnly = false) =>
        $"{columnName}({(isReadOnly ? "ro=1|" : "")}title={title}|dn={title})";

    /// <summary>
    /// The order of these specs is the grid's column order; Type is omitted when scoped because
    /// every row would show the same value.
    /// </summary>
    private string BuiltInGridColumns =>
        IsScopedToType
            ? $"{_valueColumn};{_descriptionColumn};{_defaultColumn};{_sortColumn}"
            : $"{_typeColumn};{_valueColumn};{_descriptionColumn};{_defaultColumn};{_sortColumn}";

    /// <summary>
    /// Extra specs follow a ';' separator; for example, AdditionalColumns "IntField1" yields the
    /// five built-in specs followed by ";IntField1".
    /// </summary>
    private string GridColumns => string.IsNullOrWhiteSpace(AdditionalColumns)
        ? BuiltInGridColumns
        : BuiltInGridColumns + ";" + AdditionalColumns;

    /// <summary>
    /// IsArchived is always last, after any additional columns, and carries no title or dn keys.
    /// </summary>
    private string VisibleColumns => $"{GridColumns};IsArchived";

    /// <summary>
    /// When scoped, Type is absent from VisibleColumns, so a read-only Type spec is put first in
    /// the edit form. When unscoped, the editable Type spec is already included.
    /// </summary>
    private string EditFields => IsScopedToType
        ? $"{ColumnSpec(nameof(IDefinedListBase.DefinedListType), "Type", isReadOnly: true)};{VisibleColumns}"
        : VisibleColumns;

    private IDictionary<string, object?> DefaultValues
    {
        get
        {
            // A new dictionary is built on each read, and BuildRenderTree reads it while
            // rendering, so DateCreated is the UTC time of the latest render, not of the save.
            var defaults = new Dictionary<string, object?>
            {
                { nameof(ICreateTransaction.CreatedBy), CreatedByUserName },
                { nameof(ICreateTransaction.DateCreated), DateTime.UtcNow }
            };

            if (IsScopedToType)
            {
                // Pre-fills new rows with the scoped type so they fall inside the Filters below.
                defaults[nameof(IDefinedListBase.DefinedListType)] = DefinedListType;
            }

            return defaults;
        }
    }

    /// <summary>
    /// Null when unscoped, so the grid is given no filter and shows every type.
    /// </summary>
    private FilterDataSourceBy[]? Filters => IsScopedToType
        ? [new FilterDataSourceBy { ColumnName = nameof(IDefinedListBase.DefinedListType), Value = DefinedListType }]
        : null;

    private Task OnRecordBeforeSave(RecordBeforeSaveEventArgs args)
    {
        // Overwrites any DateUpdated already in the record data each time the grid raises
        // RecordBeforeSave.
        args.Data[nameof(IUpdateTransaction.DateUpdated)] = DateTime.UtcNow;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Refreshes the underlying grid's data.
    /// </summary>
    public Task Refresh() => _grid?.Refresh() ?? Task.CompletedTask;

    /// <summary>
    /// Programmatically opens an Add dialog on the underlying grid. No-op if the editor isn't
    /// ready or the grid is in read-only mode.
    /// </summary>
    public Task BeginAdd() => (!ReadOnly && _grid is not null) ? _grid.BeginAdd() : Task.CompletedTask;

    /// <summary>
    /// Sequence numbers are fixed literals so the render diff matches each attribute across
    /// renders. Every property above is re-evaluated here.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DataGrid<Guid>>(0);
        builder.AddAttribute(1, "DataStoreName", DataStoreName);
        builder.AddAttribute(2, "DataListName", "DefinedList");
        builder.AddAttribute(3, "FriendlyDataListName", EffectiveFriendlyDataListName);
        builder.AddAttribute(4, "ReadOnly", ReadOnly);
        builder.AddAttribute(5, "EnableColumnFiltering", true);
        builder.AddAttribute(6, "EnableGrouping", !IsScopedToType);
        builder.AddAttribute(7, "GroupColumns", GroupColumns);
        builder.AddAttribute(8, "InitialSortColumns", InitialSortColumns);
        builder.AddAttribute(9, "VisibleColumns", VisibleColumns);
        builder.AddAttribute(10, "EditFields", EditFields);
        builder.AddAttribute(11, "DefaultValues", DefaultValues);
        builder.AddAttribute(12, "Filters", Filters);
        // Binding the callback to this component makes it re-render after OnRecordBeforeSave
        // completes.
        builder.AddAttribute(13, "RecordBeforeSave", EventCallback.Factory.Create<RecordBeforeSaveEventArgs>(this, OnRecordBeforeSave));
        builder.AddAttribute(14, "FriendlyIDCalculator", _friendlyIDCalculator);
        builder.AddAttribute(15, "EditModeButtons", EditModeButtons);
        builder.AddAttribute(16, "IncludeArchivedRecords", IncludeArchivedRecords);
        // Forwards the parent's callbacks unchanged; when the parent supplies none, the grid
        // receives empty callbacks.
        builder.AddAttribute(17, "OnException", EventCallback.Factory.Create(this, OnException));
        builder.AddAttribute(18, "RecordSaved", EventCallback.Factory.Create(this, RecordSaved));
        // The cast is valid because the captured component is the DataGrid<Guid> opened above.
        builder.AddComponentReferenceCapture(19, component => _grid = (DataGrid<Guid>)component);
        builder.CloseComponent();
    }
}
