/*
 * Key names for the key=value parts of the in-memory data source connection string.
 */
namespace TELTATRO.CRUD.InfrastructureForTests
{
    public class ConnectionStringKeys
    {
        public const string ColumnSpecificationsKey = "ColumnSpecifications";

        public const string ItemsKey = "Items";

        public const string DataListNameKey = "DataListName";

    }
}
