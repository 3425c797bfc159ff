/*
 * Renders a textarea bound to CurrentValueAsString. Rows, maxlength, readonly, placeholder and a
 * pixel height are applied only when given. Changes go to OnValueChanged, focus loss marks the
 * field touched, and the text is stored exactly as typed.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TELTATRO.CRUD.UI.Components.InputComponents;

public class TextAreaField : InputFieldBase<object>
{
    [Parameter] public int? Rows { get; set; }

    [Parameter] public decimal? MaxLength { get; set; }

    [Parameter] public bool IsReadonly { get; set; }

    [Parameter] public string Placeholder { get; set; }

    [Parameter] public int Height { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "textarea");
        builder.AddAttribute(1, "id", ID);
        builder.AddAttribute(2, "class", GetInputCssClass());
        // Rows is always passed. A null value leaves the attribute out, because Blazor drops
        // attributes whose value is null.
        builder.AddAttribute(3, "rows", Rows);
        builder.AddAttribute(4, "value", BindConverter.FormatValue(CurrentValueAsString));

        if (MaxLength.HasValue)
        {
            builder.AddAttribute(6, "maxlength", MaxLength);
        }

        builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder<string>(this,
            value => OnValueChanged(new ChangeEventArgs { Value = value }), CurrentValueAsString));

        if (IsReadonly)
        {
            builder.AddAttribute(9, "readonly", "readonly");
        }

        if (!string.IsNullOrEmpty(Placeholder))
        {
            builder.AddAttribute(10, "placeholder", Placeholder);
        }

        // A Height of zero or less adds no style, so the rows setting or the browser default
        // decides the size.
        if (Height > 0)
        {
            builder.AddAttribute(11, "style", $"height:{Height}px");
        }

        builder.AddAttribute(12, "onfocusout", EventCallback.Factory.Create(this, MarkTouched));
        builder.CloseElement();
    }

    /// <summary>
    /// Parsing always succeeds and keeps the raw text as the value.
    /// </summary>
    protected override bool TryParseValueFromString(string value, out object? result) {
        result = value;

        return true;
    }
}
