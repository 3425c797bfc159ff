/*
 * Describes a grid column whose cells link to a per-row address. The host supplies AddressForRow;
 * GetAddress applies it and NavigateToRecord turns the result into in-app navigation. IsLinkColumn
 * matches column names without regard to case. FindTemplateConflict uses the same match to report
 * a column template that would collide with the link.
 */
using Microsoft.AspNetCore.Components;
using System.Dynamic;

namespace TELTATRO.CRUD.UI.Components.Model;

/// <summary>
/// Defines a column whose cell body is an anchor - click the text, middle-click for a
/// new tab, keyboard-focus it the same way a user would. The host app supplies the
/// per-row address; the destination and the "go without auto-scroll" treatment are both
/// specification policy, not host responsibility.
/// </summary>
public class RecordLinkSpecification
{
    public string ColumnName { get; }

    /// <summary>
    /// The full destination address for a row, derived from that row's data -
    /// e.g. "/inspection/project/{id}". The specification learns no addressing scheme,
    /// so any host string pattern works.
    /// </summary>
    public Func<ExpandoObject, string?> AddressForRow { get; }

    /// <summary>
    /// Optional css class(es) applied to the anchor, e.g. to wear a theme button colour.
    /// May be paired with an explicit custom class via the standard CustomClass parameter.
    /// </summary>
    public string? LinkCssClass { get; }

    /// <summary>
    /// Optional markup rendered immediately after the anchor - the companion spot for an
    /// edit-in-place affordance such as a pencil icon button, which must NOT be part of
    /// the link: a spinning spinner inside an anchor (or a a modal edit form opening from
    /// rendering one) is not a sane default, and that happens on a different
    /// grid without a <see cref="RecordLinkSpecification"/>).
    /// </summary>
    public Func<ExpandoObject, RenderFragment?>? TrailingContentForRow { get; init; }

    /// <summary>
    /// No argument is checked; a null addressForRow is tolerated later, because GetAddress then
    /// returns null.
    /// </summary>
    public RecordLinkSpecification(string columnName,
        Func<ExpandoObject, string?> addressForRow,
        string? linkCssClass = null)
    {
        ColumnName = columnName;
        AddressForRow = addressForRow;
        LinkCssClass = linkCssClass;
    }

    /// <summary>
    /// Ordinal case-insensitive match, so "ProjectName" matches "projectname"; a null argument
    /// never matches.
    /// </summary>
    public bool IsLinkColumn(string? columnName)
        => ColumnName is not null
           && ColumnName.Equals(value: columnName, comparisonType: StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The destination for a row, or null when the host supplied none - in which case
    /// the column renders as plain text, with no anchor and no pointer cursor.
    /// </summary>
    public string? GetAddress(ExpandoObject? row) => row is null || AddressForRow is null
        ? null
        : AddressForRow(row);

    /// <summary>
    /// Executes the specification's navigation policy with the default app target. Anchors
    /// are disabled and clicks use programmatic navigation directly because <c>data-enhance-nav="false"</c>
    /// still produced a native full document load in the current enhanced-navigation environment.
    /// That browser contract is not part of the specification policy.
    /// </summary>
    public void NavigateToRecord(NavigationManager navigationManager, ExpandoObject row)
    {
        // An address of null or "" means the row has no link, so nothing happens.
        string? address = GetAddress(row);
        if (string.IsNullOrEmpty(address))
        {
            return;
        }

        // The address is resolved to an absolute URI before comparing, so a relative
        // "/inspection/project/7" is skipped when it resolves to the page already shown.
        if (navigationManager.ToAbsoluteUri(address) == new Uri(navigationManager.Uri))
        {
            // Navigating a no-op changed location throws; the link column already has
            // the focus the user asked for.
            return;
        }

        // Keep navigation same-document and non-forcing: forced interactive SSR
        // navigation still re-renders the request-global designer route shell.
        navigationManager.NavigateTo(address, forceLoad: false, replace: false);
    }

    /// <summary>
    /// The contradiction check belongs to the specification: the Grid hook discards
    /// templates because the column has a link, so every host would otherwise need to
    /// rediscover that conflict independently. Returns null when there is no problem.
    /// </summary>
    public string? FindTemplateConflict(IEnumerable<GridColumnTemplateSpecification>? templates)
    {
        // A null list, an empty list and null entries all count as no conflict; only a template
        // whose column matches under IsLinkColumn produces the message.
        if (templates is null
            || !templates.Any(predicate: t => IsLinkColumn(t?.ColumnName)))
        {
            return null;
        }

        return $"ERROR: Column '{ColumnName}' has both a record link and a column template. " +
               $"The record link is drawn; remove the template.";
    }
}
