/*
 * Builds the ordered list of grid column models from column definitions and an optional
 * visible-columns specification. With no specification, every definition is kept in order, and
 * only the first maxColumnsToDisplay columns other than _id are visible. With a specification,
 * VisibleColumnParser splits it into sections, each section's settings are read and matched to a
 * definition by field name, and _id and FriendlyID are then inserted hidden if missing. Columns
 * named in the exportable specification and not yet placed are appended hidden, and the
 * exportableCols dictionary of unplaced definitions keeps them from duplicating grid columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.CRUD.UI.Components.Helpers;
using TELTATRO.CRUD.UI.Components.Model;
using Syncfusion.Blazor.Grids;

namespace TELTATRO.CRUD.UI.Components.Helpers
{
    public class DataGridColumnLoader
    {
        /// <summary>
        /// exportableColumnsSpecification is read only when a visible specification is given.
        /// </summary>
        public IList<GridColumnModel> LoadColumns(IColumnDefinition[] columnDefinitions, string visibleColumnsSpecification, int maxColumnsToDisplay, string exportableColumnsSpecification = null)
        {
            var columns = new List<GridColumnModel>();
            if (string.IsNullOrEmpty(visibleColumnsSpecification))
            {
                // The lambda captures this counter, which grows only for visible columns; with 12
                // definitions, _id first and a maximum of 10, _id is hidden, the next 10 are
                // visible and the last is hidden.
                var visibleColumnsCount = 0;

                columns = columnDefinitions.Select(c =>
                {
                    var isVisible = visibleColumnsCount < maxColumnsToDisplay && c.Name != "_id";
                    if (isVisible) visibleColumnsCount++;
                    return new GridColumnModel(c.Name, c.DisplayName, string.Empty, c.Type, isVisible, string.Empty, TextAlign.Left, true);
                }).ToList();
            }
            else
            {
                // ToDictionary throws if two definitions share a name, and entries are removed as
                // columns are placed.
                var exportableCols = columnDefinitions.ToDictionary(x => x.Name, x => x);

                columns = new List<GridColumnModel>();
                string[] colssArr = VisibleColumnParser.SplitByColumnSeparator(visibleColumnsSpecification);

                foreach (string str in colssArr)
                {
                    List<Dictionary<ColumnsSettingType, string>> GetColumnArr = VisibleColumnParser.GetColumnSettings(str);

                    var fieldName = "";
                    var displayName = "";
                    var visible = "";
                    var width = "";
                    var formatStr = "";
                    var canSort = "";
                    // These values are reset for each section, and showCol starts as true so a
                    // section without a Visible setting stays shown.
                    var showCol = "true";
                    var hasCustomDispName = false;
                    string IANATimeZoneID = null;

                    // Each entry is tested against the keys in this order and only the first
                    // matching key is read, so Timezone is read only from an entry that also
                    // carries Type.
                    foreach (var lst in GetColumnArr)
                    {
                        if (lst.ContainsKey(ColumnsSettingType.Column))
                        {
                            lst.TryGetValue(ColumnsSettingType.Column, out fieldName);
                        }
                        else if (lst.ContainsKey(ColumnsSettingType.Title))
                        {
                            // Once a Title setting is present it wins even when empty, giving a
                            // blank header instead of the definition's name.
                            hasCustomDispName = true;
                            lst.TryGetValue(ColumnsSettingType.Title, out displayName);
                        }
                        else if (lst.ContainsKey(ColumnsSettingType.ColumnDefaultAlignment))
                        {
                            lst.TryGetValue(ColumnsSettingType.ColumnDefaultAlignment, out visible);
                        }
                        else if (lst.ContainsKey(ColumnsSettingType.Width))
                        {
                            lst.TryGetValue(ColumnsSettingType.Width, out width);
                        }
                        else if (lst.ContainsKey(ColumnsSettingType.Type))
                        {
                            lst.TryGetValue(ColumnsSettingType.Type, out formatStr);

                            if(lst.ContainsKey(ColumnsSettingType.Timezone))
                            {
                                lst.TryGetValue(ColumnsSettingType.Timezone, out IANATimeZoneID);
                            }
                        }
                        else if (lst.ContainsKey(ColumnsSettingType.ColumnCanSort))
                        {
                            lst.TryGetValue(ColumnsSettingType.ColumnCanSort, out canSort);
                        }
                        else if (lst.ContainsKey(ColumnsSettingType.Visible))
                        {
                            lst.TryGetValue(ColumnsSettingType.Visible, out showCol);
                        }
                    }

                    TextAlign alignType = TextAlign.Left;
                    // isValid is true only when canSort parses as a boolean, true or false, so a
                    // missing or other value makes isBoolHidden true for the last constructor
                    // argument.
                    var isValid = !string.IsNullOrEmpty(canSort) && bool.TryParse(canSort, out _);
                    var isBoolHidden = !isValid;
                    // The visible variable holds the alignment text here; parsing ignores case,
                    // and on failure the out value becomes the enum default, replacing Left.
                    Enum.TryParse<TextAlign>(visible, true, out alignType);

                    // A section whose field name matches no definition is skipped without error.
                    var matchedColDef = columnDefinitions.FirstOrDefault(x => x.Name == fieldName);
                    if (matchedColDef != null)
                    {
                        var friendlyName = !string.IsNullOrWhiteSpace(displayName) || hasCustomDispName
                            ? displayName
                            : matchedColDef.DisplayName;

                        // Only the exact lower-case text false hides a column, and the width text
                        // is passed through unchanged as the third argument.
                        columns.Add(new GridColumnModel(matchedColDef.Name, friendlyName, width, matchedColDef.Type, showCol != "false", formatStr, alignType, isBoolHidden)
                        {
                            IANATimeZoneID = IANATimeZoneID
                        });
                        if (exportableCols.ContainsKey(matchedColDef.Name)) exportableCols.Remove(matchedColDef.Name);
                    }
                }

                // A missing _id is inserted hidden at index 0.
                if (!columns.Any(x => x.Name == "_id"))
                {
                    var colDef = columnDefinitions.FirstOrDefault(x => x.Name == "_id");
                    if (colDef != null)
                    {
                        columns.Insert(0, new GridColumnModel(colDef.Name, colDef.DisplayName, string.Empty, colDef.Type, false, string.Empty, TextAlign.Left, true)); //add pk from metadata
                        if (exportableCols.ContainsKey(colDef.Name)) exportableCols.Remove(colDef.Name);
                    }
                }

                if (!columns.Any(x => x.Name == "FriendlyID"))
                {
                    var colDef = columnDefinitions.FirstOrDefault(x => x.Name == "FriendlyID");
                    if (colDef != null)
                    {
                        // The index is 1, or 0 for an empty list, which is directly after _id when
                        // it was inserted above.
                        columns.Insert(Math.Min(1, columns.Count), new GridColumnModel(colDef.Name, colDef.DisplayName, string.Empty, colDef.Type, false, string.Empty, TextAlign.Left, true)); //add from metadata
                        if (exportableCols.ContainsKey(colDef.Name)) exportableCols.Remove(colDef.Name);
                    }
                }


                if (!string.IsNullOrEmpty(exportableColumnsSpecification))
                {
                    // The export specification uses the same separator, and each part is taken as
                    // a plain field name.
                    string[] exportableArr = VisibleColumnParser.SplitByColumnSeparator(exportableColumnsSpecification);
                    foreach (string exportCols in exportableArr)
                    {
                        // Names already placed or not defined are skipped, and removal after
                        // appending means a name listed twice is added once.
                        if (exportableCols.ContainsKey(exportCols))
                        {
                            var colDef = exportableCols[exportCols];
                            // Export-only columns are hidden, with 0 as the third argument.
                            columns.Add(new GridColumnModel(exportCols, colDef.DisplayName, "0", colDef.Type, false, "", TextAlign.Left, true));
                            exportableCols.Remove(exportCols);
                        }
                    }
                }
            }

            return columns;
        }
    }
}
