/*
 * Data item for one defined-list entry, with value, description, default flag, sort order,
 * selection state and grouping field, plus a copy method.
 */
using TELTATRO.Common.OtherExtensions;
namespace TELTATRO.CRUD.UI.Components.Model;

public class DefinedListItem
{
    public string ID { get; set; }

    public string DefinedListType { get; set; }

    public string DefinedListValue { get; set; }

    public string DefinedListDescription { get; set; }

    public bool DefinedListDefault { get; set; }

    public int DefinedListSort { get; set; }

    public bool Selected { get; set; }

    public string GroupByField { get; set; }

    /// <summary>
    /// MemberwiseClone already copies every property; as all are strings or value types, changing
    /// the copy, e.g. its Selected flag, leaves the original untouched.
    /// </summary>
    public DefinedListItem DeepCopy()
    {
        var other = (DefinedListItem)this.MemberwiseClone();
        other.ID = ID;
        other.DefinedListType = DefinedListType;
        other.DefinedListValue = DefinedListValue;
        other.DefinedListDescription = DefinedListDescription;
        other.DefinedListDefault = DefinedListDefault;
        other.DefinedListSort = DefinedListSort;
        other.Selected = Selected;
        other.GroupByField = GroupByField;

        return other;
    }
}
