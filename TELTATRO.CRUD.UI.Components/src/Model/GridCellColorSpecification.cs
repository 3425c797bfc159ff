/*
 * Describes one conditional colouring rule for a grid column, styled either by an inline
 * background colour or by a CSS class. The public constructor builds the colour form and ForClass
 * builds the class form. Both reject null, empty or whitespace arguments, so every rule carries a
 * column, a match pattern and exactly one of BackgroundColor or CssClass.
 */
namespace TELTATRO.CRUD.UI.Components.Model;

/// <summary>
/// Define one rule for conditionally coloring grid cells.
/// </summary>
public class GridCellColorSpecification
{
    /// <summary>
    /// The column name to format
    /// </summary>
    public string ColumnName { get; }

    /// <summary>
    /// The background color for the cell.
    /// </summary>
    public string? BackgroundColor { get; }

    /// <summary>
    /// CSS class to add to a matching cell instead of an inline background color.
    /// When set, the grid adds this class (in place of <see cref="BackgroundColor"/>).
    /// </summary>
    public string? CssClass { get; }

    /// <summary>
    /// Match pattern, case insensitive.
    /// e.g. value == "Complete" 
    /// </summary>
    public string MatchPattern { get; }


    /// <summary>
    /// Produces a colour rule with CssClass left null; any argument that is null, empty or
    /// whitespace, such as "  ", throws ArgumentException naming that parameter.
    /// </summary>
    public GridCellColorSpecification(string columnName, string backgroundColor, string matchPattern)
    {
        if (string.IsNullOrWhiteSpace(columnName))
        {
            throw new ArgumentException("Required parameter was not specified", nameof(columnName));
        }

        if (string.IsNullOrWhiteSpace(backgroundColor))
        {
            throw new ArgumentException("Required parameter was not specified", nameof(backgroundColor));
        }

        if (string.IsNullOrWhiteSpace(matchPattern))
        {
            throw new ArgumentException("Required parameter was not specified", nameof(matchPattern));
        }

        ColumnName = columnName;
        BackgroundColor = backgroundColor;
        MatchPattern = matchPattern;
    }

    /// <summary>
    /// Performs no validation of its own. It is reached only from ForClass, which has already
    /// checked every argument, and it receives a null colour for the class form.
    /// </summary>
    private GridCellColorSpecification(string columnName, string? backgroundColor, string matchPattern, string cssClass)
    {
        ColumnName = columnName;
        BackgroundColor = backgroundColor;
        MatchPattern = matchPattern;
        CssClass = cssClass;
    }

    /// <summary>
    /// Build a rule that applies <paramref name="cssClass"/> (instead of an inline
    /// background color) to matching cells. The class is added through the row's CSS
    /// cascade, so themes or apps can style the column without overriding companion CSS.
    /// </summary>
    public static GridCellColorSpecification ForClass(string columnName, string cssClass, string matchPattern)
    {
        if (string.IsNullOrWhiteSpace(columnName))
        {
            throw new ArgumentException("Required parameter was not specified", nameof(columnName));
        }

        if (string.IsNullOrWhiteSpace(cssClass))
        {
            throw new ArgumentException("Required parameter was not specified", nameof(cssClass));
        }

        if (string.IsNullOrWhiteSpace(matchPattern))
        {
            throw new ArgumentException("Required parameter was not specified", nameof(matchPattern));
        }

        // Passing null for the background colour is what marks this rule as the class form rather
        // than the colour form.
        return new GridCellColorSpecification(columnName, null, matchPattern, cssClass);
    }
}
