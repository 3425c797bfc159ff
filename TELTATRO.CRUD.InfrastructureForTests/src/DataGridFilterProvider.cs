/*
 * Holds only an optional, settable FriendlyID string and has no behavior.
 */
namespace TELTATRO.CRUD.InfrastructureForTests
{
    public class DataGridFilterProvider
    {
        public string? FriendlyID { get; set; }
    }
}
