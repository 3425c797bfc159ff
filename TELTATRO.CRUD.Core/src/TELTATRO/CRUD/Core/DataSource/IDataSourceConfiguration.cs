/*
 * Connection string, plus assembly and full type names, for a data source.
 */
namespace TELTATRO.CRUD.Core.DataSource
{
    public interface IDataSourceConfiguration
    {
        public string ConnectionString { get; }

        public string Assembly { get; }

        public string FullType { get; }
    }
}
