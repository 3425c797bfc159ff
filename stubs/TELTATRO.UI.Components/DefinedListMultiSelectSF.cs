// Stand-in for TELTATRO.UI.Components.DefinedListMultiSelectSF of the maker's TELTATRO.UI.Components
// library, written from 006's callers (AddOne.razor, EditOne.razor.g.cs; used for "_CSV" columns): a
// plain <select multiple> over a defined list, with exactly the parameters they pass.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using TELTATRO.CRUD.DataAccess;

namespace TELTATRO.UI.Components
{
    /// <summary>
    /// Offers the values of one defined list (see DefinedListOptions) in a multiple-choice select.
    /// Value holds the chosen DefinedListValues separated by commas ("A,C"); changing the choice
    /// raises ValueChanged with the new comma-separated list in the list's order ("" for none). A
    /// list that fails to load raises OnException when it is bound, otherwise shows the error
    /// message in place of the select.
    /// </summary>
    public class DefinedListMultiSelectSF : ComponentBase
    {
        [Inject] public IDataListQuery DataListQuery { get; set; } = default!;

        [Parameter] public string? ID { get; set; }
        [Parameter] public string DataStoreName { get; set; } = "";
        [Parameter] public string DefinedListType { get; set; } = "";
        [Parameter] public string? Value { get; set; }
        [Parameter] public string? PlaceHolderText { get; set; }
        [Parameter] public string? ValidationCssClasses { get; set; }
        [Parameter] public EventCallback<string> ValueChanged { get; set; }
        [Parameter] public EventCallback<Exception> OnException { get; set; }

        private IReadOnlyList<DefinedListOption>? _options;
        private (string Store, string Type)? _loadedFor;
        private string? _loadError;

        private HashSet<string> SelectedValues =>
            new((Value ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));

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
                if (OnException.HasDelegate)
                    await OnException.InvokeAsync(ex);
                else
                    _loadError = ex.Message;
            }
        }

        private async Task OnChange(ChangeEventArgs args)
        {
            // A multiple select reports its chosen values as a string array.
            var chosen = args.Value switch
            {
                string[] values => values,
                IEnumerable<string> values => values.ToArray(),
                string single => new[] { single },
                _ => Array.Empty<string>(),
            };
            var chosenSet = new HashSet<string>(chosen);
            Value = string.Join(",", (_options ?? Array.Empty<DefinedListOption>()).Select(o => o.Value).Where(chosenSet.Contains));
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

            var selected = SelectedValues;
            builder.OpenElement(10, "select");
            builder.AddAttribute(11, "id", ID);
            builder.AddAttribute(12, "class", DefinedListOptions.CssClass(ValidationCssClasses));
            builder.AddAttribute(13, "multiple", true);
            builder.AddAttribute(14, "title", PlaceHolderText);
            builder.AddAttribute(15, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));

            foreach (var option in _options ?? Array.Empty<DefinedListOption>())
            {
                builder.OpenElement(20, "option");
                builder.SetKey(option.Value);
                builder.AddAttribute(21, "value", option.Value);
                builder.AddAttribute(22, "selected", selected.Contains(option.Value));
                builder.AddContent(23, option.Text);
                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }
}
