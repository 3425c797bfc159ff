/*
 * Turns list item codes into title-cased display text with Humanizer.
 */
using Humanizer;

namespace TELTATRO.CRUD.UI.Components.Extensions;

public static class StringExtensions
{
    /// <summary>
    /// split slashed text and humanize each word seperately
    /// </summary>
    public static string HumanizeDefinedListItemText(this string itemText)
    {
        // Each side of the slash is humanized on its own and rejoined with spaced slashes, e.g.
        // "orderStatus/paymentType" becomes "Order Status / Payment Type".
        if (itemText.Contains('/'))
        {
            var parts = itemText.Split('/');

            var item1 = parts[0].Humanize(LetterCasing.Title);
            var item2 = parts[1].Humanize(LetterCasing.Title);

            return item1 + " / " + item2;
        }
        else
        {
            return itemText.Humanize(LetterCasing.Title);
        }
    }
}
