/*
 * Shows a select that lists every option from the supplied type groups and renders the editor for
 * the selected option. The SelectedType setter keeps the chosen string and its matching option
 * object in step, so the markup's @bind and the editor's render condition always agree. Each
 * parameter update looks up the current selection again in the new groups and falls back to the
 * first available option, or to none. Because the editor is keyed by type, changing the selection
 * discards the old editor instance and builds a new one.
 */
using System.ComponentModel.DataAnnotations;
using TELTATRO.CRUD.UI.Components.Events;
using TELTATRO.CRUD.UI.Components.Model;
using Microsoft.AspNetCore.Components;

namespace TELTATRO.CRUD.UI.Components;

/// <summary>
/// Drop-in component for editing any of the BLICKS defined lists. Renders a
/// type drop-down followed by the standard <see cref="DefinedListEditor"/>
/// for the chosen type. Pass <see cref="TypeGroups"/> to scope the list of
/// types the user can pick from — useful for filtering backward-compat
/// aliases out of the picker while the underlying <c>DefinedListType</c>
/// column may still hold them.
/// </summary>
public partial class DefinedListAdmin : ComponentBase
{
    private DefinedListEditor _editor;
    private string _selectedType;
    private DefinedListTypeOption _selectedOption;
    /// <summary>
    /// A fresh id for each instance lets the label's for attribute point at this instance's select
    /// even when several admins share a page.
    /// </summary>
    private readonly string _selectID = $"defined-list-type-{Guid.NewGuid():N}";

    [Required]
    [Parameter] public string DataStoreName { get; set; }

    /// <summary>
    /// Groups of types offered in the picker. When null, no types are offered.
    /// </summary>
    [Parameter] public IReadOnlyList<DefinedListTypeGroup> TypeGroups { get; set; }

    [Parameter] public string FriendlyDataListName { get; set; }
    [Parameter] public bool ReadOnly { get; set; }
    [Parameter] public bool ShowGridAddButton { get; set; } = true;
    [Parameter] public bool IncludeArchivedRecords { get; set; }
    /// <summary>Forwarded to the inner <see cref="DefinedListEditor"/>.</summary>
    [Parameter] public EventCallback<TELTATRO.Common.ErrorHandling.Exceptions.SimpleFriendlyException> OnException { get; set; }
    /// <summary>Forwarded to the inner <see cref="DefinedListEditor"/>.</summary>
    [Parameter] public EventCallback<RecordSavedEventArgs> RecordSaved { get; set; }
    [Required]
    [EditorRequired]
    [Parameter] public string CreatedByUserName { get; set; }
    [Parameter] public string ControlsCssClass { get; set; }

    /// <summary>
    /// Triggers the inner editor's BeginAdd() flow. Useful when
    /// <see cref="ShowGridAddButton"/> is false.
    /// </summary>
    public Task BeginAdd()
        => _editor is null || _selectedOption is null
           ? Task.CompletedTask
           : _editor.BeginAdd();

    /// <summary>
    /// For example, "mb-3" yields "b3-defined-list-admin__controls mb-3", while a null or
    /// whitespace value yields the base class alone.
    /// </summary>
    private string WrapperCssClass => string.IsNullOrWhiteSpace(ControlsCssClass)
        ? "b3-defined-list-admin__controls"
        : $"b3-defined-list-admin__controls {ControlsCssClass}";

    /// <summary>
    /// Assigning a type that matches no option leaves _selectedOption null, which hides the editor.
    /// </summary>
    private string SelectedType
    {
        get => _selectedType;
        set
        {
            _selectedType = value;
            _selectedOption = FindOption(value);
        }
    }

    /// <summary>
    /// If the new groups no longer contain the previous type, the selection moves to the first
    /// option of the first group that has options. If TypeGroups is null or every group lacks
    /// options, the selection becomes null.
    /// </summary>
    protected override void OnParametersSet()
    {
        var current = FindOption(_selectedType);
        SelectedType = current?.DefinedListType
                       ?? AllOptions().FirstOrDefault()?.DefinedListType;
    }

    /// <summary>
    /// Null groups and groups with null Options are skipped, so the markup and the lookups never
    /// enumerate null.
    /// </summary>
    private IEnumerable<DefinedListTypeGroup> ValidGroups()
        => (TypeGroups ?? Array.Empty<DefinedListTypeGroup>())
            .Where(group => group?.Options is not null);

    private IEnumerable<DefinedListTypeOption> AllOptions()
        => ValidGroups().SelectMany(group => group.Options);

    /// <summary>
    /// The comparison is ordinal and case-sensitive, and the first match wins when the same type
    /// appears in several groups.
    /// </summary>
    private DefinedListTypeOption FindOption(string definedListType)
        => AllOptions().FirstOrDefault(option => option.DefinedListType == definedListType);
}
