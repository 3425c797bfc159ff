/*
 * Parses the column layout text of a grid: columns separated by semicolons, each a name optionally
 * followed by parenthesised settings separated by '|', such as Name(title=A;B|width=120). Title
 * values may hold separators and parentheses, so MaskTitles first overwrites each title value with
 * 'x' characters of the same length. SplitByColumnSeparator splits that masked copy on ';' and
 * cuts the original text at the same positions; GetColumnSettings reads one column's masked text
 * with regular expressions and restores the real titles from a queue in order of appearance.
 * FindTitleEnd decides where each title stops.
 */
using TELTATRO.CRUD.Core.Columns;
using System.Text.RegularExpressions;

namespace TELTATRO.CRUD.UI.Components.Helpers;

public static class VisibleColumnParser
{
    /// <summary>
    /// Matches "title=" in any case, with optional spaces before '=', only right after '(' or '|',
    /// so the word inside a value is not taken as a key.
    /// </summary>
    private static readonly Regex TitleKey = new(@"(?<=[(|]\s*)title\s*=", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    /// <summary>
    /// Anchored at the scan position: a '|' that starts the next key=, or a ')' followed by ';' or
    /// the end of the text; either one ends a title.
    /// </summary>
    private static readonly Regex NextSetting = new(@"\G\|\s*([A-Za-z]+\s*=|\)\s*(;|$))", RegexOptions.Compiled);
    /// <summary>
    /// Anchored: a ')' that closes the settings, followed by ';', the end of the text, or a new '('
    /// or '|' key=.
    /// </summary>
    private static readonly Regex ColumnClose = new(@"\G\)\s*(;|$|[(|]\s*[A-Za-z]+\s*=)", RegexOptions.Compiled);

    public static List<Dictionary<ColumnsSettingType, string>> GetColumnSettings(string visibleColumn)
    {
        var titles = new Queue<string>();
        var maskedSettings = MaskTitles(visibleColumn, titles);

        // If there's a separator left over, the visibleColumn expression was probably not properly delimited
        if (maskedSettings.Contains(',') || maskedSettings.Contains(';'))
        {
            throw new ArgumentException($"Could not parse column $({visibleColumn})");
        }

        var columnSettings = new List<Dictionary<ColumnsSettingType, string>>();

        // Defined-list expressions select one of the first two patterns, depending on whether any
        // '=' is present; all other text uses the third pattern.
        var isDefinedListExpression = maskedSettings.Contains("[DL(")
                             || maskedSettings.Contains("[DL_CSV(");
        var results = isDefinedListExpression
                    ? maskedSettings.Contains('=')
                    ? Regex.Matches(maskedSettings, @"[A-Za-z0-9_ /\[\]\=\.\(\)\\-]+(?=\([^)]*\))|\b[A-Za-z0-9\-\=\.? ]+(?:\b|(?<=\?))|=", RegexOptions.Compiled).ToArray()
                    : Regex.Matches(maskedSettings, @"[A-Za-z0-9_ /\[\]\=.()?]+\w*", RegexOptions.Compiled).ToArray()
                    : Regex.Matches(maskedSettings, @"[-:A-Za-z0-9 /\[\]\=.&?]+\w*", RegexOptions.Compiled).ToArray();

        if (results.Length == 0)
        {
            throw new ArgumentException($"Could not parse column $({visibleColumn})");
        }
        // The first match is the column name and each later match becomes its own one-entry
        // dictionary; a match that fits no branch adds an empty one. For masked "Name(title=xxx)"
        // the matches are "Name" and "title=xxx", giving Column=Name and then Title taken from the
        // queue.
        for (var idx = 0; idx < results.Length; idx++)
        {

            var columnSetting = new Dictionary<ColumnsSettingType, string>();
            if (idx == 0)
            {
                columnSetting.Add(ColumnsSettingType.Column, results[idx].Value);
            }
            else
            {
                // The value is the text between the first and second '='; a match without '='
                // gives "".
                var settingValue = results[idx].Value.Split("=").Length > 1
                                   ? results[idx].Value.Split("=")[1]
                                   : "";
                // A masked title value is only 'x' characters, so the real text is dequeued, and
                // queue order follows match order. When the queue is empty the match falls
                // through, and the Title branch below stores the masked text.
                var isTitle = results[idx].Value.TrimStart().StartsWith(ColumnsSettingType.Title.ToString(), StringComparison.OrdinalIgnoreCase);
                if (isTitle && titles.TryDequeue(out var title))
                {
                    columnSetting.Add(ColumnsSettingType.Title, title);
                }
                else if (results[idx].Value.Contains(ColumnsSettingType.Width.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    if (settingValue.Length == 0 || !char.IsDigit(settingValue[0]))
                    {
                        throw new Exception($"Could not parse columns.  Please check the convention.  visibleColumn = '{visibleColumn}'");
                    }
                    columnSetting.Add(ColumnsSettingType.Width, settingValue);
                }
                else if (results[idx].Value.Contains(ColumnsSettingType.Title.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    columnSetting.Add(ColumnsSettingType.Title, settingValue);
                }
                else if (results[idx].Value.Contains(ColumnsSettingType.DL.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    columnSetting.Add(ColumnsSettingType.DL, settingValue);
                }
                else if (results[idx].Value.Contains(ColumnsSettingType.Type.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    if (settingValue.Contains("TZ"))
                    {
                        // For "date TZ UTC" the split gives "date " and " UTC", stored as Type
                        // "date" and Timezone "UTC".
                        var items = settingValue.Split("TZ");
                        var format = items[0].Trim().TrimEnd(',');
                        columnSetting.Add(ColumnsSettingType.Type, format);
                        columnSetting.Add(ColumnsSettingType.Timezone, items[1].Trim());
                    }
                    else
                    {
                        columnSetting.Add(ColumnsSettingType.Type, settingValue);
                    }
                }
                else if (results[idx].Value.Contains("visible", StringComparison.OrdinalIgnoreCase))
                {
                    columnSetting.Add(ColumnsSettingType.Visible, settingValue);
                }
                else if (results[idx].Value.Contains(ColumnsSettingType.BV.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    // BV is stored only as "true"; any other value leaves this dictionary empty.
                    if (settingValue.ToLower() == "true" || settingValue.ToLower().StartsWith("y"))
                    {
                        columnSetting.Add(ColumnsSettingType.BV, "true");
                    }
                }
            }

            columnSettings.Add(columnSetting);

        }

        return columnSettings;
    }

    public static string[] SplitByColumnSeparator(string visibleColumns)
    {
        // Whitespace-only input throws; empty columns produced by doubled or trailing ';' are
        // dropped at the end.
        if (string.IsNullOrWhiteSpace(visibleColumns))
        {
            throw new ArgumentException($"'{nameof(visibleColumns)}' cannot be null or whitespace.", nameof(visibleColumns));
        }

        var maskedColumns = MaskTitles(visibleColumns);
        var splits = new List<string>();

        var nextIndex = 0;
        foreach (var masked in maskedColumns.Split(';'))
        {
            // Masking keeps the length unchanged, so each masked piece's length maps back to the
            // same span of the original; +1 steps over the ';'. For "Name(title=A;B);Age" the
            // masked pieces "Name(title=xxx)" and "Age" yield "Name(title=A;B)" and "Age".
            splits.Add(visibleColumns[nextIndex..(nextIndex + masked.Length)].Trim());
            nextIndex += masked.Length + 1;
        }

        return splits.Where(column => column.Length > 0).ToArray();
    }

    /// <summary>
    /// The titles queue is optional because SplitByColumnSeparator needs only the masking.
    /// </summary>
    private static string MaskTitles(string columnText, Queue<string>? titles = null)
    {
        var masked = columnText.ToCharArray();
        var searchPosition = 0;
        var match = TitleKey.Match(columnText);

        while (match.Success)
        {
            var titleStart = match.Index + match.Length;
            var titleEnd = FindTitleEnd(columnText, titleStart);
            // The next search starts after the title, or at titleStart when no end was found, so
            // the loop always moves forward.
            searchPosition = Math.Max(titleStart, titleEnd);

            // When no end is found the title is neither masked nor queued.
            if (titleEnd >= 0)
            {
                titles?.Enqueue(columnText[titleStart..titleEnd]);
                Array.Fill(masked, 'x', titleStart, titleEnd - titleStart);
            }

            match = TitleKey.Match(columnText, searchPosition);
        }

        return new string(masked);
    }

    /// <summary>
    /// Returns the index just past the title, or -1. A ')' at depth 0 that closes the column ends
    /// the title at once. Parentheses opened inside the title are counted, and while nested the
    /// first column-closing ')' is remembered as a fallback, used when a following setting starts
    /// while still nested or when the text ends.
    /// </summary>
    private static int FindTitleEnd(string columnText, int start)
    {
        var nesting = 0;
        var fallbackParen = -1;

        for (var i = start; i < columnText.Length; i++)
        {
            if (NextSetting.IsMatch(columnText, i))
            {
                return nesting > 0 && fallbackParen >= 0 ? fallbackParen : i;
            }

            if (columnText[i] == '(')
            {
                nesting++;
            }
            else if (columnText[i] == ')')
            {
                var closesColumn = ColumnClose.IsMatch(columnText, i);

                if (nesting == 0)
                {
                    if (closesColumn)
                    {
                        return i;
                    }
                }
                else
                {
                    nesting--;

                    if (closesColumn && fallbackParen < 0)
                    {
                        fallbackParen = i;
                    }
                }
            }
        }

        return fallbackParen;
    }
}
