/*
 * Renders a text input that also handles values stored as a JSON-style array of strings. When the
 * current text matches the array pattern, the input is wrapped in an input-group div and made
 * readonly unless IsEditable is set. With AllowEdit, an Edit button raises OnEditIconClick with
 * the raw value, FriendlyName and FieldName. InitialInputValue records the array value first seen
 * and keeps the button visible afterwards. On focus loss, plain text typed while that value is
 * held is wrapped into a one-element JSON array. Errors from the button handler are logged, mapped
 * to ErrorMessage or ShowReloadError, and passed on through OnException.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using TELTATRO.CRUD.UI.Components.EditFields;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TELTATRO.Common.Logging;
using TELTATRO.CRUD.DataAccess.Exceptions;

namespace TELTATRO.CRUD.UI.Components.InputComponents
{
    public class TextField : InputFieldBase<object>
  {
    protected bool ShowSpinner = true, ShowReloadError;
    protected string SpinnerText = "";
    /// <summary>
    /// An empty string means no array value has been captured yet. Both the render logic and
    /// OnFocusOut test for it.
    /// </summary>
    protected string InitialInputValue = "";
    /// <summary>
    /// Matches text such as ["a", "b"], including whitespace around the brackets and items. At
    /// least one quoted item is needed, so [] does not match.
    /// </summary>
    protected string pattern = @"^\s*\[\s*""(.*?)""\s*(,\s*""(.*?)""\s*)*\]\s*$"; // Pattern for an array of strings
    [Parameter] public DataInputType HtmlInputType { get; set; }

    [Parameter] public decimal? MinLength { get; set; }

    [Parameter] public decimal? MaxLength { get; set; }

    [Parameter] public string Pattern { get; set; }

    [Parameter] public bool IsReadonly { get; set; }

    [Parameter] public string Placeholder { get; set; }

    [Parameter] public bool AllowEdit { get; set; }

    [Parameter] public string FriendlyName { get; set; }

    [Parameter] public string FieldName { get; set; }

    [Parameter] public bool IsEditable { get; set; }
    [Parameter] public EventCallback<(string, string, string)> OnEditIconClick { get; set; }
    [Inject] public IErrorLogger ErrorLogger { get; set; }
    public string ErrorMessage { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      // This is worked out again on every render from the current text, so the wrapper and the
      // readonly state follow edits made elsewhere.
      bool isArrayValue = IsArrayValues(CurrentValueAsString);

      // Array values can't be typed over directly unless IsEditable allows it. They are meant to
      // be changed through the Edit button.
      bool enableReadonly = isArrayValue && IsEditable == false;

      if (isArrayValue)
      {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "input-group edit-textfield-icon");
      }

      builder.OpenElement(2, "input");
      // MultiEmail maps to the email type, because its lower-cased name is not an HTML input type.
      builder.AddAttribute(3, "type", HtmlInputType == DataInputType.MultiEmail ? "email" : HtmlInputType.ToString().ToLower());
      builder.AddAttribute(4, "id", this.ID);
      builder.AddAttribute(5, "class", GetInputCssClass());
      builder.AddAttribute(6, "value", BindConverter.FormatValue(this.CurrentValueAsString));

      if (MinLength.HasValue)
      {
        builder.AddAttribute(7, "minlength", MinLength);
      }

      if (MaxLength.HasValue)
      {
        builder.AddAttribute(8, "maxlength", MaxLength);
      }

      builder.AddAttribute(9, "onchange", EventCallback.Factory.CreateBinder<string>(this,
      value => OnValueChanged(new ChangeEventArgs { Value = value }), CurrentValueAsString));

      // Focus loss does more than MarkTouched here; see OnFocusOut, which may rewrite the value.
      builder.AddAttribute(10, "onfocusout", EventCallback.Factory.Create(this, OnFocusOut));

      if (!string.IsNullOrEmpty(Pattern))
      {
        builder.AddAttribute(11, "pattern", Pattern);
      }

      if (IsReadonly || enableReadonly)
      {
        builder.AddAttribute(12, "readonly", "readonly");
      }

      if (!string.IsNullOrEmpty(Placeholder))
      {
        builder.AddAttribute(13, "placeholder", Placeholder);
      }

      builder.CloseElement();

      // && binds tighter than ||, so the button shows when AllowEdit is set and the value is an
      // array, or whenever InitialInputValue is already captured, even if the text is no longer an
      // array.
      if (AllowEdit && isArrayValue || InitialInputValue != "")
      {
        if (!this.IsEditable)
        {
          // Only the first value is kept. Once InitialInputValue is set, later renders leave it as
          // it is.
          this.InitialInputValue = InitialInputValue == "" ? this.CurrentValueAsString : InitialInputValue;
        }

        builder.OpenElement(14, "button");
        builder.AddAttribute(15, "type", "button");
        builder.AddAttribute(16, "class", "btn btn-sm");
        builder.AddAttribute(17, "onclick", EventCallback.Factory.Create(this, () => ShowEditValuesPopup()));
        // Added as raw markup so the icon element renders as HTML rather than as text.
        builder.AddMarkupContent(18, "Edit <i class='fas fa-edit'></i>");
        builder.CloseElement(); // Close button
      }

      if (isArrayValue)
      {
        builder.CloseElement(); // Close div
      }
    }

    private bool IsArrayValues(string value)
    {
      // Blank or null text is never treated as an array, and the regex is not run on it.
      return !string.IsNullOrWhiteSpace(value) && Regex.IsMatch(value, pattern);
    }

    // Opening the edit values popup
    private async Task ShowEditValuesPopup()
    {
      try
      {
        // The tuple order is value, FriendlyName, FieldName, and handlers must read it in that
        // order.
        await OnEditIconClick.InvokeAsync((CurrentValueAsString, this.FriendlyName, this.FieldName));
      }
      catch (Exception ex)
      {
        await HandleExceptionAsync(ex, "Sorry, we couldn't show the form because an error occurred!");
      }
    }

    /// <summary>
    /// The default message is used only when the caller gives none. ShowEditValuesPopup passes its
    /// own message.
    /// </summary>
    private async Task HandleExceptionAsync(Exception ex, string error = "Sorry, we couldn't save the record because an error occurred!")
    {
      ErrorLogger.AddToErrorLog(ex, LogMetaData.None);

      // FriendlyException messages are shown as they are. A connection failure only sets
      // ShowReloadError and leaves ErrorMessage as it was. Anything else gets the generic message
      // and clears the reload flag.
      if (ex is FriendlyException)
      {
        ErrorMessage = ex.Message;
      }
      else if (ex is CouldNotConnectException)
      {
        ShowReloadError = true;
      }
      else
      {
        ErrorMessage = error;
        ShowReloadError = false;
      }

      if (OnException.HasDelegate)
      {
        // The outer exception carries ErrorMessage with the original as inner exception. After a
        // connection failure, that message is whatever was set before.
        await OnException.InvokeAsync(new Exception(ErrorMessage, ex));
      }
    }

    protected override bool TryParseValueFromString(string value, out object? result) {
      result = value;
      return true;
    }

    private void OnFocusOut()
    {
      MarkTouched();
     
      // convert text input to array like structure
      if (this.AllowEdit && InitialInputValue != "" && !string.IsNullOrEmpty(CurrentValueAsString) && !Regex.IsMatch(CurrentValueAsString, pattern))
      {
        // For example, typed text abc becomes ["abc"], which then matches the pattern and renders
        // as an array again.
        var stringList = new List<string> { CurrentValueAsString };
        string jsonString = JsonSerializer.Serialize(stringList);
        CurrentValueAsString = jsonString;
      }

      if(string.IsNullOrEmpty(CurrentValueAsString) && IsEditable)
        {
          InitialInputValue = ""; // if editable and empty, remove the edit button or clean on close event
        }
    }
  }
}
