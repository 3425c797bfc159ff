/*
 * Title-cases defined-list item labels for display using Humanizer.
 */
using Humanizer;

namespace TELTATRO.CRUD.UI.Components.Extensions;

public static class StringExtensions
{
    /// <summary>
    /// Humanizes a defined-list item label for display. Labels that contain a "/" are
    /// treated as "a/b" pairs and humanized on each side, preserving "a / b" spacing.
    /// Labels without a "/" are humanized as a whole.
    /// </summary>
    public static string HumanizeDefinedListItemText(this string itemText)
    {
        if (itemText.Contains('/'))
        {
            // For "a/b" the two sides are humanized separately and joined as "A / B".
            var parts = itemText.Split('/');
            var first = parts[0].Humanize(LetterCasing.Title);
            var second = parts[1].Humanize(LetterCasing.Title);
            return first + " / " + second;
        }
        return itemText.Humanize(LetterCasing.Title);
    }
}
