/*
 * Kinds of data source back ends, with fixed numeric values.
 */
namespace TELTATRO.CRUD.Core
{
    public enum DataProviderType
    {
        SqlServer    = 0,
        MySql        = 1,
        Excel        = 2,
        InMemory     = 3,
    }
}
