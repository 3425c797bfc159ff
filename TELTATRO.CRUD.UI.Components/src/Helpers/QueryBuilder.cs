/*
 * Assembles a dash-prefixed text query from clauses set by fluent calls; each call validates its
 * input, overwrites any earlier value of that clause and returns the same builder. Build emits
 * select and from first, then where, orderby and pagination only when they were set, and refuses
 * pagination without an ordering. Example: Select("Name").FromTable("People").Where("Age >
 * 3").OrderBy(["Name"], dir).Paginate(20, 10).Build() gives "-select Name -from People -where Age
 * > 3 -orderby Name d -offset 20 -fetch 10", where d is the direction's enum name in lower case.
 */
using TELTATRO.CRUD.UI.Components.Model;

namespace TELTATRO.CRUD.UI.Components.Helpers;

public class QueryBuilder
{
    /// <summary>
    /// Each clause text already carries its keyword; a field stays null until its method is called.
    /// </summary>
    private string _selectPart;
    private string _wherePart;
    private string _fromPart;
    private string _paginationPart;
    private string _orderByPart;

    public QueryBuilder Select(string select)
    {
        if (string.IsNullOrEmpty(select))
        {
            throw new ArgumentException($"'{nameof(select)}' cannot be null or empty.", nameof(select));
        }

        _selectPart = $"select {select}";
        return this;
    }

    public QueryBuilder FromTable(string table)
    {
        if (string.IsNullOrEmpty(table))
        {
            throw new ArgumentException($"'{nameof(table)}' cannot be null or empty.", nameof(table));
        }

        _fromPart = $"from {table}";
        return this;
    }

    public QueryBuilder Where(string @where)
    {
        if (string.IsNullOrEmpty(@where))
        {
            throw new ArgumentException($"'{nameof(@where)}' cannot be null or empty.", nameof(@where));
        }

        _wherePart = $"where {@where}";
        return this;
    }

    public QueryBuilder OrderBy(string[] columns, OrderDirection orderDirection)
    {
        if (columns is null || !columns.Any())
        {
            throw new ArgumentException($"'{nameof(columns)}' cannot be null or empty.", nameof(columns));
        }

        // Every listed column shares the single direction, appended once after the comma-joined
        // names.
        _orderByPart = $"orderby {string.Join(",", columns)} {orderDirection.ToString().ToLower()}";
        return this;
    }

    public QueryBuilder OrderBy(IEnumerable<(string, OrderDirection)> columns)
    {
        // Materialised once so the input sequence is enumerated only a single time.
        var columnsList = columns?.ToList();

        if (columnsList is null || !columnsList.Any())
        {
            throw new ArgumentException($"'{nameof(columns)}' cannot be null or empty.", nameof(columns));
        }

        // Each column keeps its own direction: [("A", d1), ("B", d2)] becomes "orderby A d1,B d2"
        // with both direction names in lower case.
        _orderByPart = $"orderby {string.Join(",", columnsList.Select(c => $"{c.Item1} {c.Item2.ToString().ToLower()}"))}";
        return this;
    }

    public QueryBuilder Paginate(int skip, int take)
    {
        // take must be at least 1, while skip may be 0.
        if (take <= 0)
        {
            throw new ArgumentOutOfRangeException("take cannot be negative or zero");
        }

        if (skip < 0)
        {
            throw new ArgumentOutOfRangeException("skip cannot be negative");
        }

        _paginationPart = $"offset {skip} -fetch {take}";
        return this;
    }

    public string Build()
    {
        var query = new System.Text.StringBuilder();
        query.Append($"-{_selectPart} -{_fromPart}");

        if (!string.IsNullOrEmpty(_wherePart))
        {
            query.Append($" -{_wherePart}");
        }

        if (!string.IsNullOrEmpty(_orderByPart))
        {
            query.Append($" -{_orderByPart}");
        }

        if (!string.IsNullOrEmpty(_paginationPart))
        {
            // Checked in Build rather than in Paginate, so OrderBy and Paginate may be called in
            // either order.
            if (string.IsNullOrEmpty(_orderByPart))
            {
                throw new InvalidOperationException("Pagination requires orderby.  Check InitialSortColumns in the grid configuration.");
            }

            query.Append($" -{_paginationPart}");
        }

        return query.ToString();
    }

    public static string GetSafeSqlColumnName(string name)
    {
        return name;
    }
}
