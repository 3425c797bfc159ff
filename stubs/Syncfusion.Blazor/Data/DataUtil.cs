// Stand-in for Syncfusion Blazor (not served), written from 006's caller (CustomDataGridAdaptor.ReadAsync):
// grouping and aggregates over rows held in memory, in plain LINQ.
using System.Collections;
using System.Globalization;
using Syncfusion.Blazor.Grids;

namespace Syncfusion.Blazor.Data;

public static class DataUtil
{
    /// <summary>
    /// Groups the rows by the value of field, keeping the order in which keys are first met. A key
    /// whose field has a format in format is turned into that formatted text. Each group carries
    /// its rows, its count, the given level and, when aggregates are asked for, their values over
    /// its rows. The stand-in loads every group's rows at once: isLazyLoad and isLazyGroupExpandAll
    /// change nothing.
    /// </summary>
    public static IEnumerable Group<T>(IEnumerable data, string field, List<Aggregate>? aggregates, int level,
        IDictionary<string, string>? format, bool isLazyLoad = false, bool isLazyGroupExpandAll = false)
    {
        string? keyFormat = null;
        format?.TryGetValue(field, out keyFormat);

        var groups = new List<Grids.Group>();
        var byKey = new Dictionary<string, Grids.Group>();
        foreach (var row in (data ?? Array.Empty<T>()).Cast<T>())
        {
            object? key = RowValues.Get(row, field);
            if (keyFormat != null && key is IFormattable formattable)
            {
                key = formattable.ToString(keyFormat, CultureInfo.CurrentCulture);
            }

            var lookup = key?.ToString() ?? "\0null";
            if (!byKey.TryGetValue(lookup, out var group))
            {
                group = new Grids.Group { Field = field, Key = key, Level = level };
                byKey[lookup] = group;
                groups.Add(group);
            }
            group.Items.Add(row);
        }

        foreach (var group in groups)
        {
            group.Count = group.Items.Count;
            if (aggregates != null)
            {
                group.Aggregates = PerformAggregation(group.Items, aggregates);
            }
        }
        return groups;
    }

    /// <summary>
    /// Computes each aggregate over the rows (rows inside groups included), keyed "Field - type"
    /// with the type in lower case, e.g. "Amount - sum". Sum and Average use the values that convert
    /// to decimal; Min and Max compare the non-null values; Count counts rows; TrueCount and
    /// FalseCount count true and false values.
    /// </summary>
    public static IDictionary<string, object> PerformAggregation(IEnumerable data, List<Aggregate>? aggregates)
    {
        var result = new Dictionary<string, object>();
        var rows = Flatten(data).ToList();
        foreach (var aggregate in aggregates ?? new List<Aggregate>())
        {
            if (string.IsNullOrEmpty(aggregate.Field) || string.IsNullOrEmpty(aggregate.Type))
            {
                continue;
            }

            var type = aggregate.Type.ToLowerInvariant();
            var values = rows.Select(row => RowValues.Get(row, aggregate.Field!)).ToList();
            var numbers = values.Select(RowValues.ToDecimal).Where(n => n.HasValue).Select(n => n!.Value).ToList();
            var present = values.Where(v => v != null).ToList();
            object? value = type switch
            {
                "sum" => numbers.Sum(),
                "average" => numbers.Count == 0 ? null : numbers.Average(),
                "min" => present.Count == 0 ? null : present.OrderBy(v => v, RowValues.Comparer).First(),
                "max" => present.Count == 0 ? null : present.OrderBy(v => v, RowValues.Comparer).Last(),
                "count" => rows.Count,
                "truecount" => values.Count(v => v is true || (v is string s && bool.TryParse(s, out var b) && b)),
                "falsecount" => values.Count(v => v is false || (v is string s && bool.TryParse(s, out var b) && !b)),
                _ => throw new NotSupportedException($"Aggregate type '{aggregate.Type}' is not supported."),
            };
            result[$"{aggregate.Field} - {type}"] = value!;
        }
        return result;
    }

    /// <summary>The rows of data, with groups replaced by the rows they hold.</summary>
    internal static IEnumerable<object> Flatten(IEnumerable? data)
    {
        foreach (var item in data ?? Array.Empty<object>())
        {
            if (item is Grids.Group group)
            {
                foreach (var inner in Flatten(group.Items))
                {
                    yield return inner;
                }
            }
            else if (item != null)
            {
                yield return item;
            }
        }
    }
}

/// <summary>Reads fields of rows (dictionaries such as ExpandoObject, or objects by property) and tests filters.</summary>
internal static class RowValues
{
    public static object? Get(object? row, string field)
    {
        switch (row)
        {
            case null:
                return null;
            case IDictionary<string, object?> nullableDictionary:
                return nullableDictionary.TryGetValue(field, out var value) ? value : null;
            case IDictionary dictionary:
                return dictionary.Contains(field) ? dictionary[field] : null;
            default:
                return row.GetType().GetProperty(field)?.GetValue(row);
        }
    }

    public static decimal? ToDecimal(object? value)
    {
        if (value == null || value is bool)
        {
            return null;
        }
        try
        {
            return Convert.ToDecimal(value, CultureInfo.CurrentCulture);
        }
        catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException)
        {
            return null;
        }
    }

    /// <summary>Orders null first, then same-typed comparable values, numbers by value, else text (ignoring case).</summary>
    public static readonly IComparer<object?> Comparer = Comparer<object?>.Create(Compare);

    private static int Compare(object? x, object? y)
    {
        if (x == null || y == null)
        {
            return x == null ? (y == null ? 0 : -1) : 1;
        }
        if (x.GetType() == y.GetType() && x is IComparable comparable)
        {
            return comparable.CompareTo(y);
        }
        var (dx, dy) = (ToDecimal(x), ToDecimal(y));
        if (dx.HasValue && dy.HasValue && x is not string && y is not string)
        {
            return dx.Value.CompareTo(dy.Value);
        }
        return string.Compare(Convert.ToString(x, CultureInfo.CurrentCulture), Convert.ToString(y, CultureInfo.CurrentCulture),
            StringComparison.CurrentCultureIgnoreCase);
    }

    /// <summary>Whether the row passes the filter (a complex filter joins its predicates with its Condition).</summary>
    public static bool Matches(object row, WhereFilter filter)
    {
        if (filter.IsComplex || filter.predicates.Count > 0)
        {
            var results = filter.predicates.Select(p => Matches(row, p));
            return string.Equals(filter.Condition, "or", StringComparison.OrdinalIgnoreCase) ? results.Any(r => r) : results.All(r => r);
        }
        if (string.IsNullOrEmpty(filter.Field))
        {
            return true;
        }
        return Test(Get(row, filter.Field), filter.Operator ?? "contains", filter.value, filter.IgnoreCase);
    }

    public static bool Test(object? actual, string op, object? expected, bool ignoreCase)
    {
        var comparison = ignoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture;
        var text = Convert.ToString(actual, CultureInfo.CurrentCulture) ?? "";
        var wanted = Convert.ToString(expected, CultureInfo.CurrentCulture) ?? "";
        return op.ToLowerInvariant() switch
        {
            "contains" => text.Contains(wanted, comparison),
            "startswith" => text.StartsWith(wanted, comparison),
            "endswith" => text.EndsWith(wanted, comparison),
            "equal" => string.Equals(text, wanted, comparison),
            "notequal" => !string.Equals(text, wanted, comparison),
            "greaterthan" => Comparer.Compare(actual, Coerce(expected, actual)) > 0,
            "greaterthanorequal" => Comparer.Compare(actual, Coerce(expected, actual)) >= 0,
            "lessthan" => Comparer.Compare(actual, Coerce(expected, actual)) < 0,
            "lessthanorequal" => Comparer.Compare(actual, Coerce(expected, actual)) <= 0,
            _ => throw new NotSupportedException($"Filter operator '{op}' is not supported."),
        };
    }

    /// <summary>The filter value converted to the row value's type when it converts (e.g. "5" for an int column).</summary>
    private static object? Coerce(object? expected, object? actual)
    {
        if (expected == null || actual == null || expected.GetType() == actual.GetType())
        {
            return expected;
        }
        try
        {
            return actual is DateTime && expected is string text
                ? DateTime.Parse(text, CultureInfo.CurrentCulture)
                : Convert.ChangeType(expected, actual.GetType(), CultureInfo.CurrentCulture);
        }
        catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException)
        {
            return expected;
        }
    }
}
