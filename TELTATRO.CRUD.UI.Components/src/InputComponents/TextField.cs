/*
 * Renders a text input whose value may also be a JSON-style array of strings. When the value
 * matches that array pattern, the input is wrapped in an input-group div. If editing is allowed,
 * an Edit button follows, which passes the value, FriendlyName and FieldName to OnEditIconClick.
 * InitialInputValue records the first array value that is shown, which keeps the button rendered
 * afterwards. OnFocusOut turns a plain string back into a one-element array. Errors from the edit
 * callback go to HandleExceptionAsync, which logs them, sets the error state and forwards them to
 * OnException.
 */
using System;
using TELTATRO.Common.Logging;
using TELTATRO.CRUD.UI.Components.EditFields;
using TELTATRO.CRUD.UI.Components.InputComponents.Model;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using TELTATRO.CRUD.DataAccess.Exceptions;

namespace TELTATRO.CRUD.UI.Components.InputComponents
{
    using System;

    public class TextField : InputFieldBase<object>
    {
        protected bool ShowReloadError;
        protected bool ShowSpinner = true;
        protected string SpinnerText = "";
        /// <summary>
        /// An empty string means no array value has been captured yet; the value is set during
        /// rendering.
        /// </summary>
        protected string InitialInputValue = "";
        /// <summary>
        /// Matches a bracketed list of one or more double-quoted strings separated by commas, for
        /// example ["a", "b"]; an empty [] does not match.
        /// </summary>
        protected string pattern = "^\\s*\\[\\s*\"(.*?)\"\\s*(,\\s*\"(.*?)\"\\s*)*\\]\\s*$";


        [Parameter]
        public DataInputType HtmlInputType { get; set; }

        [Parameter]
        public decimal? MinLength { get; set; }

        [Parameter]
        public decimal? MaxLength { get; set; }

        [Parameter]
        public string Pattern { get; set; }

        [Parameter]
        public bool IsReadonly { get; set; }

        [Parameter]
        public string Placeholder { get; set; }

        [Parameter]
        public bool AllowEdit { get; set; }

        /// <summary>
        /// friendlyName and use for edit popup
        /// </summary>
        [Parameter]
        public string FriendlyName { get; set; }

        [Parameter]
        public string FieldName { get; set; }

        [Parameter]
        public bool IsEditable { get; set; }

        [Parameter]
        public EventCallback<(string, string, string)> OnEditIconClick { get; set; }

        [Inject]
        public IErrorLogger ErrorLogger { get; set; }

        public string ErrorMessage { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Array values are read-only unless IsEditable is set, so they can only be changed
            // through the Edit popup.
            var addBtn = IsArrayValues(CurrentValueAsString) && IsEditable == false;
            if (IsArrayValues(CurrentValueAsString))
            {
                // The wrapper is closed at the end under the same check against the same
                // CurrentValueAsString, which keeps the tree balanced.
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "input-group edit-textfield-icon");
            }

            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "type", HtmlInputType.ToString().ToLower());
            builder.AddAttribute(2, "id", ID);
            builder.AddAttribute(3, "class", GetInputCssClass());
            builder.AddAttribute(4, "value", BindConverter.FormatValue(CurrentValueAsString));

            if (MinLength.HasValue)
            {
                builder.AddAttribute(5, "minlength", MinLength);
            }

            if (MaxLength.HasValue)
            {
                builder.AddAttribute(6, "maxlength", MaxLength);
            }

            builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder<string>(this, value =>
            {
                OnValueChanged(new ChangeEventArgs() { Value = value });
            }, CurrentValueAsString));

            builder.AddAttribute(8, "onfocusout", EventCallback.Factory.Create(this, OnFocusOut));

            if (!string.IsNullOrEmpty(Pattern))
            {
                builder.AddAttribute(9, "pattern", Pattern);
            }

            if (IsReadonly || addBtn)
            {
                builder.AddAttribute(10, "readonly", "readonly");
            }

            if (!string.IsNullOrEmpty(Placeholder))
            {
                builder.AddAttribute(11, "placeholder", Placeholder);
            }

            builder.CloseElement();

            // Once InitialInputValue is set, the button keeps rendering even if the value is no
            // longer an array or AllowEdit is false.
            if ((AllowEdit && IsArrayValues(CurrentValueAsString)) || InitialInputValue != "")
            {
                if (!IsEditable)
                {
                    // The value is captured only on the first such render while IsEditable is
                    // false; later values never overwrite it.
                    InitialInputValue = InitialInputValue == "" ? CurrentValueAsString : InitialInputValue;
                }

                builder.OpenElement(12, "button");
                builder.AddAttribute(13, "type", "button");
                builder.AddAttribute(14, "class", "btn btn-sm");
                builder.AddAttribute(15, "onclick", EventCallback.Factory.Create(this, ShowEditValuesPopup));
                builder.AddMarkupContent(16, "Edit <i class='fas fa-edit'></i>");
                builder.CloseElement();
            }

            if (IsArrayValues(CurrentValueAsString))
            {
                builder.CloseElement();
            }
        }

        bool IsArrayValues(string value)
        {
            // Null or whitespace values return false before the regex runs.
            return !string.IsNullOrWhiteSpace(value) && Regex.IsMatch(value, pattern);
        }

        private async Task ShowEditValuesPopup()
        {
            try
            {
                // The tuple order is value, friendly name, field name.
                await OnEditIconClick.InvokeAsync((CurrentValueAsString, FriendlyName, FieldName));
            }
            catch (Exception ex)
            {
                await HandleExceptionAsync(ex, "Sorry, we couldn't show the form because an error occurred!");
            }
        }

        private async Task HandleExceptionAsync(Exception ex, string error = "Sorry, we couldn't save the record because an error occurred!")
        {
            ErrorLogger.AddToErrorLog(ex, LogMetaData.None);

            switch (ex)
            {
                // FriendlyException messages are shown as they are. CouldNotConnectException only
                // sets ShowReloadError and leaves ErrorMessage unchanged. Any other exception gets
                // the supplied error text.
                case FriendlyException:
                    ErrorMessage = ex.Message;
                    break;
                case CouldNotConnectException:
                    ShowReloadError = true;
                    break;
                default:
                    ErrorMessage = error;
                    ShowReloadError = false;
                    break;
            }

            if (OnException.HasDelegate)
            {
                // The forwarded exception carries the current ErrorMessage and wraps the original
                // exception as its inner exception.
                await OnException.InvokeAsync(new Exception(ErrorMessage, ex));
            }
        }

        protected override bool TryParseValueFromString(string value, out object result)
        {
            result = value;
            return true;
        }

        private void OnFocusOut()
        {
            //if its not array values
            if (AllowEdit
                && InitialInputValue != ""
                && !string.IsNullOrEmpty(CurrentValueAsString)
                && !Regex.IsMatch(CurrentValueAsString, pattern))
            {
                // For example, with AllowEdit set and an initial value captured, typing abc and
                // leaving the field sets the value to ["abc"], which matches the pattern again.
                var strArr = new List<string>();
                strArr.Add(CurrentValueAsString);
                CurrentValueAsString = JsonSerializer.Serialize(strArr);
            }

            if (string.IsNullOrEmpty(CurrentValueAsString) && IsEditable)
            {
                // Clearing an editable field forgets the captured value, so on the next render the
                // button shows only if AllowEdit is set and the value is an array.
                InitialInputValue = "";
            }
        }
    }
}
