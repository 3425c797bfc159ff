/*
 * Builds and runs a CREATE TABLE IF NOT EXISTS statement from a DataTable. The DataTable is either
 * passed in or derived from an entity type's public properties, with the type name pluralized by
 * Humanizer as the table name. Each column's CLR type is mapped to a MySQL type with NULL or NOT
 * NULL. Non-Guid columns named ID get auto_increment, and the table's PrimaryKey columns become a
 * named primary key constraint. The statement runs synchronously on a new connection.
 */
using System.Linq;
using System.Data;
using System.Text;
using TELTATRO.Data.Core;
using MySqlConnector;
using System;
using System.ComponentModel;
using Humanizer;

namespace TELTATRO.CRUD.MySql
{
    public class MySQLTableCreator : IMySQLTableCreator
    {
        private readonly string _connectionString;
        /// <summary>
        /// Overwritten by every CreateTable call with the name of the table being created.
        /// </summary>
        private string _tableName;

        private string _schemaName;

        public MySQLTableCreator(string connectionString, string schemaName)
        {
            _schemaName = schemaName;
            _connectionString = connectionString;
        }

        private DataTable ConvertToDataTable<T>()
        {
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(typeof(T));
            var table = new DataTable();
            // Example: an entity type named Customer gives the table name "Customers".
            table.TableName = typeof(T).Name.Pluralize();

            foreach (PropertyDescriptor prop in properties)
            {
                // Nullable types are unwrapped, so int? becomes Int32. Columns added this way keep
                // DataColumn's default AllowDBNull of true, so they become NULL columns, and no
                // primary key is set on them.
                table.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
            }

            return table;
        }

        public int CreateTable<TEntity>() where TEntity : PersistableEntityMinimal
        {
            var table = ConvertToDataTable<TEntity>();
            return CreateTable(table);
        }

        public int CreateTable(DataTable table)
        {
            // Null tables, blank table names and a blank connection string all return 0 without
            // opening a connection.
            if (table == null)
                return 0;

            if (string.IsNullOrWhiteSpace(table.TableName) || string.IsNullOrWhiteSpace(_connectionString))
                return 0;

            _tableName = table.TableName;
            using (var connection = new MySqlConnection(_connectionString))
            using (var command = new MySqlCommand(GetSqlFromDataTable(_tableName, table, _schemaName), connection))
            {
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        private static string GetSqlFromDataTable(string tableName, DataTable table, string schema)
        {
            // The schema and the table name are quoted separately, each with inner backticks
            // doubled.
            var sb = new StringBuilder($" CREATE TABLE IF NOT EXISTS `{EscapeIdentifier(schema)}`.`{EscapeIdentifier(tableName)}`( ");

            var count = table.Columns.Count;
            var i = 1;
            foreach (DataColumn column in table.Columns)
            {
                sb.AppendFormat("`{0}` {1}", EscapeIdentifier(column.ColumnName), SqlGetType(column));

                // Guid columns never get auto_increment, even when named ID, because they map to
                // VARCHAR(64).
                if (column.DataType != typeof(Guid))
                {
                    // The name comparison ignores case, so "Id", "id" and "ID" all qualify.
                    if (column.ColumnName.ToUpper().Equals("ID") || column.AutoIncrement)
                    {
                        sb.Append(" auto_increment ");
                        if (!table.PrimaryKey.Contains(column))
                            sb.Append("UNIQUE KEY ");
                    }
                }

                // Commas go only between columns: with 3 columns, after the first and the second.
                if (count > i)
                    sb.AppendFormat(", ");
                i++;
            }

            // A composite key lists its columns in PrimaryKey order, for example CONSTRAINT
            // `PK_Orders` PRIMARY KEY (`A`, `B`).
            if (table.PrimaryKey.Length > 0)
            {
                sb.AppendFormat(", CONSTRAINT `PK_{0}` PRIMARY KEY (", EscapeIdentifier(tableName));

                var pkCount = table.PrimaryKey.Length;

                i = 1;
                foreach (DataColumn dataColumn in table.PrimaryKey)
                {
                    sb.AppendFormat("`{0}`", EscapeIdentifier(dataColumn.ColumnName));

                    if (pkCount > i)
                        sb.AppendFormat(", ");
                    i++;
                }

                sb.Append(")");
            }

            sb.AppendLine(")");

            return sb.ToString();
        }

        /// <summary>
        /// Doubles every backtick, so a`b becomes a``b inside the quoted identifier; null returns
        /// null.
        /// </summary>
        private static string EscapeIdentifier(string identifier)
        {
            return identifier?.Replace("`", "``");
        }

        /// <summary>
        /// The switch matches only the exact type names listed, and any other type, such as
        /// System.Double, throws. Example: System.String with allowDbNull true gives "TEXT NULL".
        /// </summary>
        private static string SqlGetType(object type, int columnSize, bool allowDbNull)
        {
            string sqlType;
            switch (type.ToString())
            {
                case "System.Boolean":
                    sqlType = "BIT";
                    break;
                case "System.Byte":
                    sqlType = "TINYINT UNSIGNED";
                    break;
                case "System.String":
                    sqlType = "TEXT";
                    break;
                case "System.Decimal":
                    sqlType = "DECIMAL(18, 10)";
                    break;
                case "System.Int64":
                    sqlType = "BIGINT";
                    break;
                case "System.Int32":
                    sqlType = "INT";
                    break;
                case "System.DateTime":
                    sqlType = "DATETIME";
                    break;
                case "System.Guid":
                    sqlType = "VARCHAR(64)";
                    break;
                default:
                    throw new Exception(string.Format("{0} not implemented.", type));
            }

            return $"{sqlType} {(allowDbNull ? "NULL" : "NOT NULL")}";
        }

        private static string SqlGetType(DataColumn column)
        {
            return SqlGetType(column.DataType, column.MaxLength, column.AllowDBNull);
        }

    }
}
