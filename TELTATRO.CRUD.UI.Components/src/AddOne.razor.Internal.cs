/*
 * Provides the wrapper the form markup uses for controls that have no read-only switch of their
 * own, such as multi-select, drop-down, image and rich-text fields.
 */
using System.Reflection.Metadata;
using System.Security.Claims;
using TELTATRO.CRUD.Core.Extensions;
using TELTATRO.CRUD.UI.Components.EditFields;
using TELTATRO.CRUD.UI.Components.InputComponents.Model;
using TELTATRO.CRUD.UI.Components.Model;
using TELTATRO.CRUD.UI.Components.Model.Blocks;
using TELTATRO.Data.Core.Dictionaries;
using TELTATRO.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using CurrencyFieldDefinition = TELTATRO.CRUD.UI.Components.EditFields.CurrencyFieldDefinition;
using NumberFieldDefinition = TELTATRO.CRUD.UI.Components.EditFields.NumberFieldDefinition;
using TextFieldDefinition = TELTATRO.CRUD.UI.Components.EditFields.TextFieldDefinition;

namespace TELTATRO.CRUD.UI.Components;

public partial class AddOne<TDataListIdentifierType>
{
    private RenderFragment LockWhenReadOnly(
        bool isReadOnly,
        RenderFragment control)
    {
        if (!isReadOnly) return control;

        // The HTML inert attribute blocks focus, clicks and typing for the whole subtree, so a
        // read-only control still shows its value but can't be changed; the b3-readonly-lock class
        // is there for styling.
        return (RenderTreeBuilder builder) =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "b3-readonly-lock");
            builder.AddAttribute(2, "inert", true);
            builder.AddContent(3, control);
            builder.CloseElement();
        };
    }
}
