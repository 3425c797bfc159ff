/*
 * Base for the custom inputs. It keeps the bound value as an object in Value, exposes it typed as
 * CurrentValue and as text through CurrentValueAsString, and decides the red required-field
 * border. Browser changes go through OnValueChanged to the string setter, then to the subclass's
 * TryParseValueFromString, then to the CurrentValue setter. That setter stores Value, marks the
 * field touched, and raises ValueChanged only when the value differs. The cascading EditContext is
 * followed so that a form validation request marks the field touched and re-renders it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace TELTATRO.CRUD.UI.Components.InputComponents
{
    public abstract class InputFieldBase<TValue> : ComponentBase, IDisposable
    {
        private EditContext _subscribedEditContext;
        private bool _isTouched = false;

        protected abstract bool TryParseValueFromString(string value, out TValue result);

        [CascadingParameter]
        private EditContext CurrentEditContext { get; set; }

        [Parameter]
        public string ID { get; set; }

        [Parameter]
        // object to keep bind-value inside InputComponents as object
        public object Value { get; set; }

        [Parameter]
        public bool IsRequired { get; set; }

        [Parameter]
        public string ValidationCssClasses { get; set; }

        [Parameter]
        public EventCallback<TValue> ValueChanged { get; set; }

        [Parameter]
        public EventCallback<Exception> OnException { get; set; }

        /// <summary>
        /// The getter casts Value directly, so Value must be null or a TValue, or an
        /// InvalidCastException is thrown. The change check uses object Equals, so assigning a
        /// value equal to the stored one raises nothing.
        /// </summary>
        protected TValue CurrentValue
        {
            get => GetConvertedValue();
            set
            {
                var hasChanged = !EqualityComparer<object>.Default.Equals(value, Value);
                if (hasChanged)
                {
                    _isTouched = true;
                    Value = value;

                    ValueChanged.InvokeAsync((TValue)Value);
                }

            }
        }

        private TValue GetConvertedValue()
        {
            return (TValue)Value;
        }


        /// <summary>
        /// Null or empty text sets the default value. Text that fails to parse leaves Value as it
        /// was and raises nothing.
        /// </summary>
        protected string CurrentValueAsString
        {
            get => FormatValueAsString(CurrentValue);
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    CurrentValue = default;
                }
                else if (TryParseValueFromString(value, out var convertedValue))
                {
                    CurrentValue = convertedValue;
                }
            }
        }

        protected virtual void OnValueChanged(ChangeEventArgs changeEventArgs)
        {
            if (changeEventArgs.Value == null)
            {
                CurrentValueAsString = null;
            }
            else
            {
                CurrentValueAsString = changeEventArgs.Value.ToString();
            }
        }

        protected virtual void OnStringArrayValueChanged(ChangeEventArgs changeEventArgs)
        {
            if (changeEventArgs.Value == null)
            {
                CurrentValueAsString = null;
            }
            else
            {
                CurrentValueAsString = changeEventArgs.Value.ToString();
            }
        }

        /// <summary>
        /// Rebinding only when the cascaded EditContext instance changes keeps the handler from
        /// being added twice; a new form also resets the touched state.
        /// </summary>
        protected override void OnParametersSet()
        {
            if (_subscribedEditContext == CurrentEditContext)
            {
                return;
            }

            if (_subscribedEditContext != null)
            {
                _subscribedEditContext.OnValidationRequested -= OnValidationRequested;
            }

            _subscribedEditContext = CurrentEditContext;
            _isTouched = false;


            if (_subscribedEditContext != null)
            {
                _subscribedEditContext.OnValidationRequested += OnValidationRequested;
            }
        }

        protected void MarkTouched()
        {
            _isTouched = true;
        }

        /// <summary>
        /// Validation requests can arrive outside the render cycle, so the re-render is queued
        /// through InvokeAsync.
        /// </summary>
        private void OnValidationRequested(object sender, ValidationRequestedEventArgs e)
        {
            _isTouched = true;
            InvokeAsync(StateHasChanged);
        }

        protected virtual string GetInputCssClass()
        {
            // hasValue is true when Value is null or prints as empty. Example: with IsRequired
            // set, Value empty and the field inside an untouched form, there is no red border;
            // after focus leaves or the form validates, the border appears. Outside any form, it
            // shows at once.
            var hasValue = this.Value == null || String.IsNullOrEmpty(this.Value.ToString());
            var isError = this.IsRequired && hasValue &&
                          (_subscribedEditContext == null || _isTouched);

            var result = "form-control " + ValidationCssClasses + " " +
                   (isError ? "border border-danger" : "");

            return result;
        }

        protected virtual void Dispose(bool disposing)
        {

        }

        /// <summary>
        /// Detaching the handler stops the EditContext from calling into a disposed component;
        /// subclasses add cleanup by overriding Dispose(bool).
        /// </summary>
        void IDisposable.Dispose()
        {
            if (_subscribedEditContext != null)
            {
                _subscribedEditContext.OnValidationRequested -= OnValidationRequested;
                _subscribedEditContext = null;
            }
            Dispose(disposing: true);
        }

        protected virtual string FormatValueAsString(TValue value)
        {
            return value?.ToString();
        }
    }
}
