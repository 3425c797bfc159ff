namespace TELTATRO.CRUD.Core
{
    /// <summary>
    /// The columns of a row of the shared "DefinedList" list: its type (which list it belongs to),
    /// value, description, whether it is the default, and its sort order.
    /// </summary>
    public interface IDefinedListBase
    {
        string DefinedListType { get; }
        string DefinedListValue { get; }
        string DefinedListDescription { get; }
        bool DefinedListDefault { get; }
        int DefinedListSort { get; }
    }
}
