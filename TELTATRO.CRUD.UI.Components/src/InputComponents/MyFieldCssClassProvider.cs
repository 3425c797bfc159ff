/*
 * Gives a form field the is-invalid class when its EditContext holds any validation message for
 * it, and no class otherwise, regardless of whether the field was edited.
 */
using Microsoft.AspNetCore.Components.Forms;
using System.Linq;

namespace TELTATRO.CRUD.UI.Components.InputComponents
{
    public class MyFieldCssClassProvider : FieldCssClassProvider
    {
        public override string GetFieldCssClass(EditContext editContext, in FieldIdentifier fieldIdentifier)
        {
            var isValid = !editContext
              .GetValidationMessages(fieldIdentifier)
              .Any();
            if (isValid)
                return "";

            return "is-invalid";
        }
    }
}
