/*
 * Immutable pair of a row's ID and its friendly ID, both kept as strings.
 */
using Syncfusion.Blazor.Grids;

namespace TELTATRO.CRUD.UI.Components.Model
{
    public class SelectedRow
    {
        public SelectedRow(string iD, string friendlyID)
        {
            ID = iD;
            FriendlyID = friendlyID;
        }

        public string ID { get; }
        public string FriendlyID { get; }
    }
}
