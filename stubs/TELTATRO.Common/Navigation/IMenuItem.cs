// Stand-in for TELTATRO.Common.Navigation of the maker's TELTATRO.Common library, written from
// 006's callers: the components only return it (always null) as IDynamicComponent.MenuItem and
// read none of its members, so it declares none.
namespace TELTATRO.Common.Navigation
{
    /// <summary>A host menu entry that leads to a dynamic component.</summary>
    public interface IMenuItem
    {
    }
}
