/*
 * Parses the text that describes a grid column and splits a full column list on semicolons.
 * SplitByColumnSeparator cuts the list into trimmed, non-empty pieces. GetColumnSettings refuses
 * any text that still holds ',' or ';', so it reads one column at a time. It picks one of three
 * regular expressions and turns each match into a one-entry dictionary keyed by
 * ColumnsSettingType. The first match is the column name. Each later match is classified by the
 * setting name it contains, and its value is the text after '='.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TELTATRO.CRUD.Core.Columns;

namespace TELTATRO.CRUD.UI.Components.Helpers
{
    public static class VisibleColumnParser
    {
        public static List<Dictionary<ColumnsSettingType, string>> GetColumnSettings(string visibleColumn)
        {
            // A ',' or ';' anywhere rejects the text before any matching is done. A null argument
            // fails here on the Contains call.
            if (visibleColumn.Contains(',') || visibleColumn.Contains(';'))
            {
                throw new ArgumentException($"Could not parse column $({visibleColumn})");
            }

            var columnsList = new List<Dictionary<ColumnsSettingType, string>>();
            // Text holding "[DL(" or "[DL_CSV(" uses one of the first two patterns, chosen by
            // whether any '=' is present. All other text uses the third pattern.
            var isDropdownmatch = visibleColumn.Contains("[DL(") || visibleColumn.Contains("[DL_CSV(");

            // The third pattern excludes parentheses and '|', so these end a match. For
            // "Name(ColumnWidth=120)" it yields "Name" and "ColumnWidth=120".
            var matchesAgg = isDropdownmatch
                ? visibleColumn.Contains('=')
                      ? Regex.Matches(visibleColumn, @"[A-Za-z0-9_ /\[\]\=\.\(\)\\-]+(?=\([^)]*\))|\b[A-Za-z0-9\-\=\.? ]+(?:\b|(?<=\?))|=", RegexOptions.Compiled).ToArray()
                      : Regex.Matches(visibleColumn, @"[A-Za-z0-9_ /\[\]\=.()?]+\w*", RegexOptions.Compiled).ToArray()
                : Regex.Matches(visibleColumn, @"[-:A-Za-z0-9 /\[\]\=.&?]+\w*", RegexOptions.Compiled).ToArray();

            // An empty string, or text made only of characters no pattern accepts, gives no
            // matches and is rejected.
            if (matchesAgg.Length == 0)
            {
                throw new ArgumentException($"Could not parse column $({visibleColumn})");
            }

            // Every match adds exactly one dictionary, so the list has as many entries as there
            // are matches.
            for (var i = 0; i < matchesAgg.Length; i++)
            {
                var eachDict = new Dictionary<ColumnsSettingType, string>();
                if (i == 0)
                {
                    eachDict.Add(ColumnsSettingType.ColumnName, matchesAgg[i].Value);
                }
                else
                {
                    // The value is the text between the first and second '='. "ColumnWidth=120"
                    // gives "120", and a match without '=' gives "".
                    var val = matchesAgg[i].Value.Split("=").Length > 1 ? matchesAgg[i].Value.Split("=")[1] : "";
                    // Setting names are the enum names, matched case-insensitively as substrings.
                    // The branches are tested in order, so a match containing several names goes
                    // to the first branch that fits.
                    if (matchesAgg[i].Value.Contains(ColumnsSettingType.ColumnWidth.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        // The width value must start with a digit, so "ColumnWidth=" and
                        // "ColumnWidth=abc" both throw.
                        if (val.Length == 0 || !char.IsDigit(val[0]))
                        {
                            throw new Exception($"Could not parse columns.  Please check the convention.  visibleColumn = '{visibleColumn}'");
                        }
                        else
                        {
                            eachDict.Add(ColumnsSettingType.ColumnWidth, val);
                        }
                    }
                    else if (matchesAgg[i].Value.Contains(ColumnsSettingType.ColumnDisplayName.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        eachDict.Add(ColumnsSettingType.ColumnDisplayName, val);
                    }
                    else if (matchesAgg[i].Value.Contains(ColumnsSettingType.ColumnDefaultAlignment.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        eachDict.Add(ColumnsSettingType.ColumnDefaultAlignment, val);
                    }
                    else if (matchesAgg[i].Value.Contains(ColumnsSettingType.ColumnFormatString.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        if (val.Contains("TZ"))
                        {
                            // The split on "TZ" is case-sensitive, and only the first two pieces
                            // are used. "d TZ UTC" splits into "d " and " UTC", which are stored
                            // as format "d" and time zone "UTC".
                            string[] formatAndTZ = val.Split("TZ");
                            var format = formatAndTZ[0].Trim().TrimEnd(',');
                            
                            eachDict.Add(ColumnsSettingType.ColumnFormatString, format);
                            eachDict.Add(ColumnsSettingType.DateTimeIANATimeZoneID, formatAndTZ[1].Trim());
                        } else { 
                            eachDict.Add(ColumnsSettingType.ColumnFormatString, val);
                        }
                    }
                    else if (matchesAgg[i].Value.Contains("visible", StringComparison.OrdinalIgnoreCase))
                    {
                        // Any key containing "visible", in any case, stores its raw value under
                        // ColumnIsHidden without conversion.
                        eachDict.Add(ColumnsSettingType.ColumnIsHidden, val);
                    }
                    else if (matchesAgg[i].Value.Contains(ColumnsSettingType.ColumnCanSort.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        // Only "true", or a value starting with "y", in any case, stores "true".
                        // Any other value leaves this match's dictionary empty.
                        if ((val.ToLower() == "true" || val.ToLower().StartsWith("y")))
                        {
                            eachDict.Add(ColumnsSettingType.ColumnCanSort, "true");
                        }
                    }
                }

                // A match that fits no branch still adds an empty dictionary here.
                columnsList.Add(eachDict);
            }

            return columnsList;
        }

        public static string[] SplitByColumnSeparator(string visibleColumns)
        {
            // Null, empty and whitespace-only input all throw.
            if (string.IsNullOrWhiteSpace(visibleColumns))
            {
                throw new ArgumentException($"'{nameof(visibleColumns)}' cannot be null or whitespace.", nameof(visibleColumns));
            }

            // Entries are trimmed before empty ones are removed, so "a; ;b;" gives ["a", "b"].
            return visibleColumns.Split(';', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
