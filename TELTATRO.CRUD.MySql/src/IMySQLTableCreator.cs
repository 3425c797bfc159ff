/*
 * Creates a MySQL table from a DataTable or from an entity type's properties.
 */
using System.Data;
using TELTATRO.Data.Core;
using MySqlConnector;

namespace TELTATRO.CRUD.MySql
{
	public interface IMySQLTableCreator
	{
		int CreateTable(DataTable table);
		int CreateTable<TEntity>() where TEntity : PersistableEntityMinimal;
	}
}
