/*
 * Shows a dialog that lets the user pick from a field's current values and reports the chosen set
 * back as JSON. OpenDialog parses the incoming text, fills both the option list and the selection
 * from it, and then shows the dialog, so every value starts out selected. Edit serializes the
 * selection and passes (FieldName, json) to OnEdit only when that text differs from the incoming
 * value. Both paths use _addEditDialog, which OnInitialized assigns.
 */
using System.Text.Json;
using System.Text.RegularExpressions;

namespace TELTATRO.CRUD.UI.Components
{

    public partial class AddEditFieldValueDialog : ComponentBase
    {
        [Parameter]
        public string? CurrentValues { get; set; }
        [Parameter]
        public string? FieldName { get; set; }
        [Parameter]
        public string? DisplayName { get; set; }
        [Parameter]
        public bool IsEdit {  get; set; }
        [Parameter]
        public EventCallback<(string, string?)> OnEdit { get; set; }
        [Parameter]
        public EventCallback OnCancel { get; set; }
        protected override void OnParametersSet()
        { 
            
        }

        protected override void OnInitialized()
        {

            _addEditDialog = new ();
        }

        private List<ListItem> CurrentValuesList = new();

        private string[] _SelectedValues = Array.Empty<string>();

        private string _errorMessage = "";
        /// <summary>
        /// Matches a bracketed list of double-quoted items separated by commas, such as ["a", "b"].
        /// An empty list is checked with a separate pattern in OpenDialog.
        /// </summary>
        private string pattern = @"^\s*\[\s*""(.*?)""\s*(,\s*""(.*?)""\s*)*\]\s*$"; 

        protected SfDialog? _addEditDialog;

        private async Task Edit()
        {
            try
            {
                var selectedValues = JsonSerializer.Serialize(_SelectedValues);
                // The comparison is on raw text, so the selection ["a","b"] differs from the
                // incoming ["a", "b"] because of the space, and OnEdit still fires.
                if (selectedValues != CurrentValues)
                {
                    // An empty selection is sent as [""]. If the field started blank, or the
                    // selection serialized as "null", an empty string is sent instead.
                    if (selectedValues == "[]") {
                        selectedValues = "[\"\"]";
                    }
                    if( ((String.IsNullOrEmpty(CurrentValues) && selectedValues == "[\"\"]") || selectedValues == "null")) {
                        selectedValues = "";
                    }
                    await OnEdit.InvokeAsync((FieldName, selectedValues)); 
                    await CloseDialog();
                }
                await CloseDialog();
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public async Task OpenDialog( string? currentValues, string displayName, string fieldName)
        {
            _errorMessage = "";
            FieldName = fieldName;
            DisplayName = displayName; 
            CurrentValues = currentValues; 
            if (!String.IsNullOrEmpty(currentValues))
            {   
                try
                {
                    List<string> result;

                    // Text that is not a list, such as abc, becomes the single value "abc", while
                    // "[]" yields no values.
                    if (Regex.IsMatch(currentValues, pattern) || Regex.IsMatch(currentValues, @"^\s*\[\s*\]\s*$"))
                    {
                        result = JsonSerializer.Deserialize<List<string>>(currentValues);
                        // Drops blank entries, so ["a", " "] becomes ["a"].
                        result = result.Where(v => !string.IsNullOrWhiteSpace(v)).ToList();
                    }
                    else
                    {
                        result = new List<string> { currentValues };
                    }
                    CurrentValuesList = result.Select(v => new ListItem { Name = v, Value = v }).ToList();
                    _SelectedValues = result.ToArray();
                }
                catch (JsonException)
                {
                    CurrentValuesList = new();
                    _SelectedValues = Array.Empty<string>();
                    _errorMessage = "Invalid format: Please provide values in a array format (e.g., [\"value1\", \"value2\"]).";
                }
            }
            else
            {  
                CurrentValuesList = new();
                _SelectedValues = Array.Empty<string>();
            }
            await _addEditDialog.ShowAsync();
        }

        public async Task CloseDialog()
        {
           await _addEditDialog.HideAsync();
        }
        /// <summary>
        /// OpenDialog sets Name and Value to the same string.
        /// </summary>
        public class ListItem
        {
            public string? Name { get; set; }
            public string? Value { get; set; }
        }
    }
}
