// Stand-in for TELTATRO.Common.DynamicComponent of the maker's TELTATRO.Common library, written from
// 006's callers (AddOne, EditOne, OneRecord, DataRecordFileManager and DataGrid implement it).
using TELTATRO.Common.Navigation;

namespace TELTATRO.Common.DynamicComponent
{
    /// <summary>
    /// A component that a host can place by name: the name it reports, the page it sits on, the
    /// component type to render and the menu entry that leads to it (null when it has none).
    /// </summary>
    public interface IDynamicComponent
    {
        string Name { get; }
        string Page { get; }
        Type Component { get; }
        IMenuItem MenuItem { get; }
    }
}
