/*
 * Builds the ordered list of grid column models from column definitions and an optional
 * visible-columns specification. With no specification, every definition is included in order, and
 * only the first maxColumnsToDisplay columns other than _id are visible. With a specification,
 * VisibleColumnParser splits it into sections, each section's settings are read, and the section
 * is matched to a definition by field name. _id and FriendlyID are then inserted as hidden columns
 * if they are missing. Columns named in the exportable specification that were not already placed
 * are appended as hidden columns. The dictionary columnsToExcelExport tracks definitions not yet
 * placed, so appended export columns never duplicate grid columns.
 */
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.CRUD.UI.Components.Model;
using Syncfusion.Blazor.Grids;
using System;
using System.Linq;
using System.Collections.Generic;

namespace TELTATRO.CRUD.UI.Components.Helpers
{
  public class DataGridColumnLoader
  {
    /// <summary>
    /// Not used inside LoadColumns; callers supply maxColumnsToDisplay themselves.
    /// </summary>
    public const int DEFAULT_MAX_COLUMNS_TO_DISPLAY = 10;

    public IList<GridColumnModel> LoadColumns(IColumnDefinition[] columnDefinitions, string visibleColumnsSpecification, int maxColumnsToDisplay, string exportableColumnsSpecification = null)
    {
      var gridColumnModels = new List<GridColumnModel>();

      if (string.IsNullOrEmpty(visibleColumnsSpecification))
      {
        // The counter is captured by the Select lambda and increases only for visible columns. For
        // example, with 12 definitions, _id first and a maximum of 10, _id is hidden, the next 10
        // are visible and the last one is hidden.
        int visibleColumnsCount = 0;
        gridColumnModels = columnDefinitions.Select(c =>
        {
          var isVisible = visibleColumnsCount < maxColumnsToDisplay && c.Name != "_id";
          if (isVisible) visibleColumnsCount++;

          return new GridColumnModel(c.Name, c.DisplayName, string.Empty, c.Type, isVisible, displayFormat: string.Empty,
            textAlign: TextAlign.Left);
        }).ToList();
      }
      else
      {
        // ToDictionary throws if two definitions share a name. Entries are removed as columns are
        // placed, so only unplaced definitions remain for export.
        var columnsToExcelExport = columnDefinitions.ToDictionary(x => x.Name);
        gridColumnModels = new List<GridColumnModel>();
        var columnSections = VisibleColumnParser.SplitByColumnSeparator(visibleColumnsSpecification);
        
        foreach (var columnSection in columnSections)
        {
          var columnSettings = VisibleColumnParser.GetColumnSettings(columnSection);
          // These are reset for each section, so settings from one column never carry over to the
          // next.
          string fieldName = "", displayName = "", visibility = "", format = "", csvFormat = "", width = "", textAlign ="", timezone = null;
          var hasCustomDisplayName = false;
          // Each settings entry is tested against the keys in this order, and only the first
          // matching key is read. IANATimeZone is read only from an entry that also carries
          // Format.
          foreach (var kv in columnSettings)
          {
            if (kv.ContainsKey(ColumnsSettingType.FieldName))
            {
              kv.TryGetValue(ColumnsSettingType.FieldName, out fieldName);
            }
            else if (kv.ContainsKey(ColumnsSettingType.DisplayName))
            {
              // Once a display name setting is present, it is used even if empty, which gives a
              // blank header instead of the definition's name.
              hasCustomDisplayName = true;
              kv.TryGetValue(ColumnsSettingType.DisplayName, out displayName);
            }
            else if (kv.ContainsKey(ColumnsSettingType.HorizontalAlignment))
            {
              kv.TryGetValue(ColumnsSettingType.HorizontalAlignment, out textAlign);
            }
            else if (kv.ContainsKey(ColumnsSettingType.CsvExportFormat))
            {
              kv.TryGetValue(ColumnsSettingType.CsvExportFormat, out csvFormat);
            }
            else if (kv.ContainsKey(ColumnsSettingType.Format))
            {
              kv.TryGetValue(ColumnsSettingType.Format, out format);
                            if (kv.ContainsKey(ColumnsSettingType.IANATimeZone))
                            {
                                kv.TryGetValue(ColumnsSettingType.IANATimeZone, out timezone);
                            }
            }
            else if (kv.ContainsKey(ColumnsSettingType.ColumnWidth))
            {
              kv.TryGetValue(ColumnsSettingType.ColumnWidth, out width);
            }
            else if (kv.ContainsKey(ColumnsSettingType.Visibility))
            {
              kv.TryGetValue(ColumnsSettingType.Visibility, out visibility);
            }
          }

          var textAlignEnum = TextAlign.Left;

          // isAutoFit is true only when width parses as a boolean, true or false. autoFit is its
          // negation, so a missing or numeric width such as 200 leaves autoFit on.
          bool isAutoFit = !string.IsNullOrEmpty(width) && bool.TryParse(width, out var widthBool);
          var autoFit = !isAutoFit;

          // When parsing fails, the out value becomes the enum default, replacing the Left
          // assigned above. Matching ignores case, so center and Center both parse.
          Enum.TryParse<TextAlign>(textAlign, true, out textAlignEnum);

          // Sections whose field name matches no definition are skipped without error.
          var column = columnDefinitions.FirstOrDefault(x => x.Name == fieldName);
          if (column != null)
          {
            var name = (!string.IsNullOrWhiteSpace(displayName) || hasCustomDisplayName) ? displayName : column.DisplayName;
            // Only the exact lower-case text false hides a column. An empty or other visibility
            // value leaves it visible.
            gridColumnModels.Add(new GridColumnModel(column.Name, name, csvFormat, column.Type, visibility != "false",
              format, textAlignEnum, autoFit) {
              IANATimeZoneID = timezone
            });

            if (columnsToExcelExport.ContainsKey(column.Name))
            {
              columnsToExcelExport.Remove(column.Name);
            }
          }
        }

        // adding ID
        if (!gridColumnModels.Any(x => x.Name == "_id"))
        {
          // A missing _id is added at index 0, hidden and auto-fit, so it is always available to
          // the grid even when the specification leaves it out.
          var idColumn = columnDefinitions.FirstOrDefault(x => x.Name == "_id");
          if (idColumn != null)
          {
            gridColumnModels.Insert(0, new GridColumnModel(idColumn.Name, idColumn.DisplayName, string.Empty, idColumn.Type,
              visible: false, textAlign: TextAlign.Left, autoFit: true));
            if (columnsToExcelExport.ContainsKey(idColumn.Name))
            {
              columnsToExcelExport.Remove(idColumn.Name);
            }
          }
        }

        // Adding FriendlyID in specified addition -> FriendlyID
        if (!gridColumnModels.Any(x => x.Name == "FriendlyID"))
        {
          var FriendlyIdColumn = columnDefinitions.FirstOrDefault(x => x.Name == "FriendlyID");
          if (FriendlyIdColumn != null)
          {
            // FriendlyID goes to index 1, or 0 when the list is empty, which is directly after _id when _id was inserted above.
            gridColumnModels.Insert(Math.Min(1, gridColumnModels.Count),new GridColumnModel(FriendlyIdColumn.Name, FriendlyIdColumn.DisplayName, string.Empty, FriendlyIdColumn.Type,
              visible: false, textAlign: TextAlign.Left, autoFit: true));
            if (columnsToExcelExport.ContainsKey(FriendlyIdColumn.Name))
            {
              columnsToExcelExport.Remove(FriendlyIdColumn.Name);
            }
          }
        }

        // The export specification uses the same separator as the visible one, and each part is
        // taken as a plain field name.
        if (!string.IsNullOrEmpty(exportableColumnsSpecification))
        {
          var exportFieldNames = VisibleColumnParser.SplitByColumnSeparator(exportableColumnsSpecification);
          foreach (var exportFieldName in exportFieldNames)
          {
            // Names already placed or not defined are ignored. Entries are removed once appended,
            // so a name listed twice is appended once.
            if (columnsToExcelExport.ContainsKey(exportFieldName))
            {
              var columnDef = columnsToExcelExport[exportFieldName];
              // Export-only columns are hidden and auto-fit, with a csv format of 0.
              gridColumnModels.Add(new GridColumnModel(exportFieldName, columnDef.DisplayName, "0",
              columnDef.Type, false, "", TextAlign.Left, true));
              columnsToExcelExport.Remove(exportFieldName);
            }
          }
        }
      }

      return gridColumnModels;
    }
  }
}
