// Stand-in for TELTATRO.UI.Components.DefinedListDropDownSF of the maker's TELTATRO.UI.Components
// library, written from 006's callers (AddOne.razor, EditOne.razor.g.cs): a plain <select> over a
// defined list, with exactly the parameters they pass.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using TELTATRO.CRUD.DataAccess;

namespace TELTATRO.UI.Components
{
    /// <summary>
    /// Offers the values of one defined list (see DefinedListOptions) in a single-choice select,
    /// with a leading blank option labelled PlaceHolderText. Choosing an option raises ValueChanged
    /// with its DefinedListValue ("" for the blank option). With AllowDefaultValueSelection and no
    /// Value, the list's default item (DefinedListDefault) is selected once the list has loaded and
    /// ValueChanged is raised for it, so that the form holds what it shows. A list that fails to load
    /// shows its error message in place of the select.
    /// </summary>
    public class DefinedListDropDownSF : ComponentBase
    {
        [Inject] public IDataListQuery DataListQuery { get; set; } = default!;

        [Parameter] public string? ID { get; set; }
        [Parameter] public string DataStoreName { get; set; } = "";
        [Parameter] public string DefinedListType { get; set; } = "";
        [Parameter] public string? Value { get; set; }
        [Parameter] public bool IsRequired { get; set; }
        [Parameter] public string? PlaceHolderText { get; set; }
        [Parameter] public bool AllowDefaultValueSelection { get; set; }
        [Parameter] public string? ValidationCssClasses { get; set; }
        [Parameter] public EventCallback<string> ValueChanged { get; set; }

        private IReadOnlyList<DefinedListOption>? _options;
        private (string Store, string Type)? _loadedFor;
        private string? _loadError;

        protected override async Task OnParametersSetAsync()
        {
            if (_loadedFor == (DataStoreName, DefinedListType))
                return;
            _loadedFor = (DataStoreName, DefinedListType);
            try
            {
                _loadError = null;
                _options = await DefinedListOptions.LoadAsync(DataListQuery, DataStoreName, DefinedListType);
            }
            catch (Exception ex)
            {
                _options = null;
                _loadError = ex.Message;
                return;
            }

            if (AllowDefaultValueSelection && string.IsNullOrEmpty(Value) && _options.FirstOrDefault(o => o.IsDefault) is { } defaultOption)
            {
                Value = defaultOption.Value;
                await ValueChanged.InvokeAsync(defaultOption.Value);
            }
        }

        private async Task OnChange(ChangeEventArgs args)
        {
            Value = args.Value?.ToString() ?? "";
            await ValueChanged.InvokeAsync(Value);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (_loadError != null)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "text-danger");
                builder.AddContent(2, $"The list '{DefinedListType}' could not be loaded: {_loadError}");
                builder.CloseElement();
                return;
            }

            builder.OpenElement(10, "select");
            builder.AddAttribute(11, "id", ID);
            builder.AddAttribute(12, "class", DefinedListOptions.CssClass(ValidationCssClasses));
            builder.AddAttribute(13, "required", IsRequired);
            builder.AddAttribute(14, "value", Value ?? "");
            builder.AddAttribute(15, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));

            builder.OpenElement(20, "option");
            builder.AddAttribute(21, "value", "");
            builder.AddContent(22, PlaceHolderText ?? "");
            builder.CloseElement();

            foreach (var option in _options ?? Array.Empty<DefinedListOption>())
            {
                builder.OpenElement(30, "option");
                builder.SetKey(option.Value);
                builder.AddAttribute(31, "value", option.Value);
                builder.AddContent(32, option.Text);
                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }
}
