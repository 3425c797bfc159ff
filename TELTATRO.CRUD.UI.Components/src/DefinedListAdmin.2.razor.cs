/*
 * Renders a "Type:" dropdown of defined-list types, grouped by label, and below it an editor for
 * the chosen type. The selected type string and its matching option object are kept in step
 * through the SelectedType setter. Each parameter update re-checks the current choice against the
 * new groups. Groups whose Options are null are skipped both when listing and when looking up. The
 * editor gets this component's parameters plus the chosen option's extra columns.
 */
using System.ComponentModel.DataAnnotations;
using TELTATRO.Common.ErrorHandling.Exceptions;
using TELTATRO.CRUD.UI.Components.Events;
using TELTATRO.CRUD.UI.Components.Model;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TELTATRO.CRUD.UI.Components;

public class DefinedListAdmin : ComponentBase
{
	private string? _selectedType;

	private DefinedListTypeOption? _selectedOption;

	/// <summary>
	/// A new Guid per instance gives each select a unique id, so the label's "for" points to this
	/// instance's dropdown even when several admins share a page.
	/// </summary>
	private readonly string _selectID = $"defined-list-type-{Guid.NewGuid():N}";

	[Required]
	[Parameter]
	public string DataStoreName { get; set; } = null!;

	[Parameter]
	public IReadOnlyList<DefinedListTypeGroup>? TypeGroups { get; set; }

	[Parameter]
	public string? FriendlyDataListName { get; set; }

	[Parameter]
	public bool ReadOnly { get; set; }

	[Parameter]
	public bool IncludeArchivedRecords { get; set; }

	[Parameter]
	public EventCallback<SimpleFriendlyException> OnException { get; set; }

	[Parameter]
	public EventCallback<RecordSavedEventArgs> RecordSaved { get; set; }

	[Required]
	[EditorRequired]
	[Parameter]
	public string CreatedByUserName { get; set; } = null!;

	[Parameter]
	public string? ControlsCssClass { get; set; }

	private string WrapperCssClass =>
		!string.IsNullOrWhiteSpace(ControlsCssClass)
			? $"b3-defined-list-admin__controls {ControlsCssClass}"
			: "b3-defined-list-admin__controls";

	private string SelectedType
	{
		get => _selectedType;
		// Setting a type that matches no option leaves _selectedOption null, which hides the
		// editor.
		set
		{
			_selectedType = value;
			_selectedOption = FindOption(value);
		}
	}

	protected override void OnParametersSet()
	{
		// If the groups changed and the old type is gone, FindOption returns null and the
		// selection falls back to the first option of the first valid group; with no options at
		// all, both fields become null and only the dropdown renders.
		var currentOption = FindOption(_selectedType);
		SelectedType = currentOption?.DefinedListType ?? AllOptions().FirstOrDefault()?.DefinedListType;
	}

	private IEnumerable<DefinedListTypeGroup> ValidGroups()
	{
		// A null TypeGroups list is treated as empty, and null groups are dropped through group?.
		return (TypeGroups ?? Array.Empty<DefinedListTypeGroup>()).Where(group => group?.Options is not null);
	}

	private IEnumerable<DefinedListTypeOption> AllOptions()
	{
		return ValidGroups().SelectMany(group => group.Options);
	}

	private DefinedListTypeOption? FindOption(string definedListType)
	{
		return AllOptions().FirstOrDefault(option => option.DefinedListType == definedListType);
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", WrapperCssClass);
		builder.OpenElement(2, "label");
		builder.AddAttribute(3, "for", _selectID);
		builder.AddContent(4, "Type:");
		builder.CloseElement();
		BuildTypeSelect(builder);
		builder.CloseElement();

		if (_selectedOption is not null)
		{
			BuildEditor(builder);
		}
	}

	private void BuildTypeSelect(RenderTreeBuilder builder)
	{
		builder.OpenElement(10, "select");
		builder.AddAttribute(11, "id", _selectID);
		builder.AddAttribute(12, "class", "form-select");
		builder.AddAttribute(13, "value", BindConverter.FormatValue(SelectedType));
		// The binder writes the chosen option value back through the SelectedType setter, so the
		// matching option is looked up on every change.
		builder.AddAttribute(
			14,
			"onchange",
			EventCallback.Factory.CreateBinder(this, (string? value) => SelectedType = value, SelectedType)
		);
		// Marks onchange as updating the value attribute, pairing it with the binder for two-way
		// binding.
		builder.SetUpdatesAttributeName("value");

		foreach (var group in ValidGroups())
		{
			builder.OpenElement(15, "optgroup");
			builder.AddAttribute(16, "label", group.Label);

			foreach (var option in group.Options)
			{
				builder.OpenElement(17, "option");
				builder.AddAttribute(18, "value", option.DefinedListType);
				builder.AddContent(19, option.Label);
				builder.CloseElement();
			}

			builder.CloseElement();
		}

		builder.CloseElement();
	}

	private void BuildEditor(RenderTreeBuilder builder)
	{
		builder.OpenComponent<DefinedListEditor>(30);
		builder.AddAttribute(31, "DataStoreName", DataStoreName);
		builder.AddAttribute(32, "DefinedListType", _selectedOption!.DefinedListType);
		builder.AddAttribute(33, "AdditionalColumns", _selectedOption.AdditionalColumns);
		builder.AddAttribute(34, "FriendlyDataListName", FriendlyDataListName);
		builder.AddAttribute(35, "CreatedByUserName", CreatedByUserName);
		builder.AddAttribute(36, "ReadOnly", ReadOnly);
		builder.AddAttribute(37, "IncludeArchivedRecords", IncludeArchivedRecords);
		builder.AddAttribute(38, "OnException", OnException);
		builder.AddAttribute(39, "RecordSaved", RecordSaved);
		// Keying on the type makes Blazor replace the editor instance when the type changes rather
		// than reuse it.
		builder.SetKey(_selectedOption.DefinedListType);
		builder.CloseComponent();
	}
}
