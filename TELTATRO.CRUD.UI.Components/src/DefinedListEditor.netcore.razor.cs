/*
 * Edits rows of the "DefinedList" data list through a DataGrid<Guid>, in one of two modes chosen
 * by DefinedListType. With a type set, the grid is filtered to that type and hides the type
 * column. The edit form then shows the type read-only, and new records get it preset. Without a
 * type, all rows show, grouped by type. Computed properties build the column, sort, filter and
 * default values on each render, and BuildRenderTree passes them to the grid along with a save
 * hook that stamps DateUpdated.
 */
using TELTATRO.Common.ErrorHandling.Exceptions;
using TELTATRO.CRUD.Core.Compliance;
using TELTATRO.CRUD.UI.Components.Events;
using TELTATRO.CRUD.UI.Components.Model;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace TELTATRO.CRUD.UI.Components
{
    public class DefinedListEditor : ComponentBase
    {
        /// <summary>
        /// Friendly IDs are computed from the type and value columns together.
        /// </summary>
        private readonly IFriendlyIDCalculator _friendlyIDCalculator =
            new MultipleColumnFriendlyIDCalculator("DefinedListType", "DefinedListValue");

        private DataGrid<Guid> _grid;
        /// <summary>
        /// The grid offers only the Add and Edit buttons.
        /// </summary>
        private static readonly GridEditModeButton[] _editModeButtons = { GridEditModeButton.Add, GridEditModeButton.Edit };

        // Column specs use the column(prop=value|prop=value) format. The 'ro' flag marks a field read-only.
        private static string ColumnSpec(string columnName, string title, bool isReadOnly = false)
            => $"{columnName}({(isReadOnly ? "ro=1|" : "")}title={title}|dn={title})";
        /// <summary>
        /// For example, ColumnSpec("DefinedListType", "Type", isReadOnly: true) gives
        /// "DefinedListType(ro=1|title=Type|dn=Type)". Without the flag, the "ro=1|" part is left
        /// out.
        /// </summary>
        private static readonly string _typeColumn = ColumnSpec("DefinedListType", "Type");
        private static readonly string _valueColumn = ColumnSpec("DefinedListValue", "Value");
        private static readonly string _descriptionColumn = ColumnSpec("DefinedListDescription", "Description");
        private static readonly string _defaultColumn = ColumnSpec("DefinedListDefault", "Is Default?");
        private static readonly string _sortColumn = ColumnSpec("DefinedListSort", "Sort Order");

        /// <summary>
        /// Nothing in this class checks this attribute. The value is passed to the grid as given.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        [Parameter] public string DataStoreName { get; set; }
        [Parameter] public string DefinedListType { get; set; }
        [Parameter] public string FriendlyDataListName { get; set; }
        [Parameter] public bool ReadOnly { get; set; }
        [Parameter] public bool IncludeArchivedRecords { get; set; }
        [Parameter] public EventCallback<SimpleFriendlyException> OnException { get; set; }
        [Parameter] public EventCallback<RecordSavedEventArgs> RecordSaved { get; set; }
        [Parameter] public string AdditionalColumns { get; set; }
        /// <summary>
        /// Used as CreatedBy on new records unless the parent supplies another name.
        /// </summary>
        [Parameter] public string CreatedByUserName { get; set; } = "DefinedListEditor";

        private bool IsScopedToType => !string.IsNullOrWhiteSpace(DefinedListType);
        /// <summary>
        /// For example, a null FriendlyDataListName with type "Colour" gives "Colour". With no type
        /// either, the name is "Defined List entries".
        /// </summary>
        private string EffectiveFriendlyDataListName => FriendlyDataListName ?? (IsScopedToType ? DefinedListType : "Defined List entries");

        /// <summary>
        /// In scoped mode this is null, which matches EnableGrouping being false.
        /// </summary>
        private string[] GroupColumns => IsScopedToType ? null : new[] { "DefinedListType" };

        /// <summary>
        /// In scoped mode only one type is shown, so sorting by type is dropped.
        /// </summary>
        private string InitialSortColumns => IsScopedToType ? "DefinedListSort,DefinedListValue" : "DefinedListType,DefinedListSort,DefinedListValue";

        private string BuiltInGridColumns => IsScopedToType
            ? $"{_valueColumn};{_descriptionColumn};{_defaultColumn};{_sortColumn}"
            : $"{_typeColumn};{_valueColumn};{_descriptionColumn};{_defaultColumn};{_sortColumn}";

        /// <summary>
        /// AdditionalColumns goes after the built-in columns with a semicolon, so "Extra" makes the
        /// list end in "...DefinedListSort(...);Extra".
        /// </summary>
        private string GridColumns => string.IsNullOrWhiteSpace(AdditionalColumns) ? BuiltInGridColumns : BuiltInGridColumns + ";" + AdditionalColumns;

        /// <summary>
        /// IsArchived is appended as a bare name with no spec.
        /// </summary>
        private string VisibleColumns => GridColumns + ";IsArchived";

        /// <summary>
        /// In scoped mode the type column is added read-only at the front of the edit fields only.
        /// It stays out of the grid but can be seen while editing.
        /// </summary>
        private string EditFields => IsScopedToType ? (ColumnSpec("DefinedListType", "Type", isReadOnly: true) + ";" + VisibleColumns) : VisibleColumns;

        private IDictionary<string, object> DefaultValues
        {
            // Builds a new dictionary on each read. DateCreated is therefore the time of the
            // render that read it, not the time of the save.
            get
            {
                var values = new Dictionary<string, object>
                {
                    ["CreatedBy"] = CreatedByUserName,
                    ["DateCreated"] = DateTime.UtcNow
                };
                if (IsScopedToType)
                {
                    // Scope new record to this type so it appears within the same view
                    values["DefinedListType"] = DefinedListType;
                }
                return values;
            }
        }

        /// <summary>
        /// Limits the rows to the scoped type. Unscoped, this is null and all rows are shown.
        /// </summary>
        private FilterDataSourceBy[] Filters => IsScopedToType ? new[] { new FilterDataSourceBy { ColumnName = "DefinedListType", Value = DefinedListType } } : null;

        private Task OnRecordBeforeSave(RecordBeforeSaveEventArgs args)
        {
            // Stamps the UTC update time into each record's data before the grid saves it.
            args.Data["DateUpdated"] = DateTime.UtcNow;
            return Task.CompletedTask;
        }

        public Task Refresh()
        {
            // _grid is null until the reference is captured on the first render. Before that, this
            // returns a completed task and does nothing.
            return _grid?.Refresh() ?? Task.CompletedTask;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DataGrid<Guid>>(0);
            builder.AddAttribute(1, "DataStoreName", DataStoreName);
            builder.AddAttribute(2, "DataListName", "DefinedList");
            builder.AddAttribute(3, "FriendlyDataListName", EffectiveFriendlyDataListName);
            builder.AddAttribute(4, "ReadOnly", ReadOnly);
            builder.AddAttribute(5, "EnableColumnFiltering", true);
            // Grouping is enabled only when no type is set.
            builder.AddAttribute(6, "EnableGrouping", !IsScopedToType);
            builder.AddAttribute(7, "GroupColumns", GroupColumns);
            builder.AddAttribute(8, "InitialSortColumns", InitialSortColumns);
            builder.AddAttribute(9, "VisibleColumns", VisibleColumns);
            builder.AddAttribute(10, "EditFields", EditFields);
            builder.AddAttribute(11, "DefaultValues", DefaultValues);
            builder.AddAttribute(12, "Filters", Filters);
            builder.AddAttribute(13, "RecordBeforeSave", EventCallback.Factory.Create<RecordBeforeSaveEventArgs>(this, OnRecordBeforeSave));
            builder.AddAttribute(14, "FriendlyIDCalculator", _friendlyIDCalculator);
            builder.AddAttribute(15, "EditModeButtons", _editModeButtons);
            builder.AddAttribute(16, "IncludeArchivedRecords", IncludeArchivedRecords);
            // The parent's callbacks are wrapped with this component as the receiver, so the grid
            // raises them through this component.
            builder.AddAttribute(17, "OnException", EventCallback.Factory.Create<SimpleFriendlyException>(this, OnException));
            builder.AddAttribute(18, "RecordSaved", EventCallback.Factory.Create<RecordSavedEventArgs>(this, RecordSaved));
            // Captures the grid instance that Refresh uses.
            builder.AddComponentReferenceCapture(19, value => _grid = (DataGrid<Guid>)value);
            builder.CloseComponent();
        }
    }
}
