namespace TELTATRO.CRUD.UI.Components.Model;

/// <summary>
/// Represents a selected row from a grid that contains both the UUID for the row, as well as a "friendly ID" column, which is a
/// user/consumer friendly identifier that would be used to present a given record to consumers, such as the Display Name for City High School
/// where the "ID" column may contain UUIDs or long-form integers.
/// </summary>
/// <param name="iD">The Unique Identifier for a given record</param>
/// <param name="friendlyID">A friendly identifier for a given record  </param>
public class SelectedRow(string iD, string friendlyID)
{
    /// <summary>
    /// The UUID for a given record
    /// </summary>
    public string ID => iD;

    /// <summary>
    /// A friendly identifier for a given record
    /// </summary>
    public string FriendlyID => friendlyID;
}
