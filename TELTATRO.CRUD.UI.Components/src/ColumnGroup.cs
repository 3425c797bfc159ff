using TELTATRO.CRUD.Core.Columns;

namespace TELTATRO.CRUD.UI.Components;

/// <summary>
/// Consecutive columns that share a name prefix ("Address_Street", "Address_City": group
/// "Address"); columns without one form groups named "(empty)".
/// </summary>
public class ColumnGroup
{
    public const string NoGroupName = "(empty)";

    public string GroupName { get; init; } = NoGroupName;
    public List<IColumnDefinition> Columns { get; } = new();

    public static IEnumerable<ColumnGroup> GenerateColumnGroups(IEnumerable<IColumnDefinition> columnDefinitions)
    {
        var groups = new List<ColumnGroup>();
        foreach (var column in columnDefinitions)
        {
            var name = column.SimplifiedName;
            var groupName = !name.StartsWith("_") && name.Split('_').Length == 2 ? name.Split('_')[0] : NoGroupName;
            if (groups.Count == 0 || groups[^1].GroupName != groupName) groups.Add(new ColumnGroup { GroupName = groupName });
            groups[^1].Columns.Add(column);
        }
        return groups;
    }
}
