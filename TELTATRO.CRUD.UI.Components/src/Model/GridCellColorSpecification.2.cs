namespace TELTATRO.CRUD.UI.Components.Model;

public class GridCellColorSpecification
{
    /// <summary>
    /// The name of the column that the color specification is for
    /// </summary>
    public string ColumnName { get; }
    
    /// <summary>
    /// The background color to assign to cells in this column that match the specified <see cref="MatchPattern"/>
    /// </summary>
    public string? BackgroundColor { get; }
   
    /// <summary>
    /// The CSS class to assign to cells in this column that match the specified <see cref="MatchPattern"/>
    /// </summary>
    public string? CssClass { get; }

    /// <summary>
    /// Contains a set of comma-delimited values (e.g., if the column contains integer values of 1 through 4, this property
    /// could be a string like "1, 3, 4" to specify the custom formatting should be applied to columns that contain those numbers
    /// </summary>
    public string MatchPattern { get; }

    /// <summary>
    /// Initializes a new instance of the GridCellColorSpecification class with the specified column name, background color, and value
    /// match pattern.
    /// </summary>
    /// <param name="columnName">The name of the column to which the color specification applies. Cannot be null, empty, or consist only of
    /// whitespace.</param>
    /// <param name="backgroundColor">The background color to use for cells in the specified column that match the criteria. Cannot be null,
    /// empty, or consist only of whitespace.</param>
    /// <param name="matchPattern">A pattern used to identify which cell values in the column should be colored. Cannot be null, empty, or
    /// consist only of whitespace.</param>
    /// <exception cref="ArgumentException">Thrown if columnName, backgroundColor, or matchPattern is null, empty, or consists only of
    /// whitespace.</exception>
    public GridCellColorSpecification(string columnName, string backgroundColor, string matchPattern)
    {
        if (string.IsNullOrWhiteSpace(columnName)) throw new ArgumentException("Required parameter was not specified", nameof(columnName));
        if (string.IsNullOrWhiteSpace(backgroundColor)) throw new ArgumentException("Required parameter was not specified", nameof(backgroundColor));
        if (string.IsNullOrWhiteSpace(matchPattern)) throw new ArgumentException("Required parameter was not specified", nameof(matchPattern));

        ColumnName = columnName;
        BackgroundColor = backgroundColor;
        MatchPattern = matchPattern;
    }

    private GridCellColorSpecification(string columnName, string? backgroundColor, string matchPattern, string? cssClass)
    {
        ColumnName = columnName;
        BackgroundColor = backgroundColor;
        MatchPattern = matchPattern;
        CssClass = cssClass;
    }

    /// <summary>
    /// Creates a new instance of the GridCellColorSpecification class for the specified column and CSS class.
    /// </summary>
    /// <remarks>Use this method to define how cell colors are determined for a grid column based on a CSS class.
    /// The columnName and cssClass parameters must not be null or empty. The resulting configuration will be used to
    /// determine cell formatting when the grid is populated.</remarks>
    /// <param name="columnName">The name of the column to which the color specification applies. Cannot be null or empty.</param>
    /// <param name="cssClass">The CSS class to use for determining the color of cells in the specified column. Cannot be null or empty.</param>
    /// <returns>A GridCellColorSpecification instance configured for the specified column and CSS class.</returns>
    public static GridCellColorSpecification ForClass(string columnName, string? cssClass, string matchPattern)
    {
        if (string.IsNullOrWhiteSpace(columnName)) throw new ArgumentException("Required parameter was not specified", nameof(columnName));
        if (string.IsNullOrWhiteSpace(cssClass)) throw new ArgumentException("Required parameter was not specified", nameof(cssClass));
        if (string.IsNullOrWhiteSpace(matchPattern)) throw new ArgumentException("Required parameter was not specified", nameof(matchPattern));

        return new GridCellColorSpecification(columnName, backgroundColor: null, matchPattern, cssClass: cssClass);
    }
}
