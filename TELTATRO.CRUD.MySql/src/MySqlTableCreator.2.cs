/*
 * Builds and runs a MySQL CREATE TABLE IF NOT EXISTS statement from a DataTable, or from an entity
 * type whose properties become the columns. CreateTable<TEntity> turns the type into a DataTable
 * first. CreateTable(DataTable) then generates the SQL with GetSqlFromDataTable and executes it on
 * a new connection. GetSqlFromDataTable maps each column through SqlGetType and quotes every name
 * with QuoteIdentifier.
 */
using System.ComponentModel;
using System.Data;
using TELTATRO.Data.Core;
using Humanizer;
using MySqlConnector;
using System;
using System.Data.Common;
using System.Text;

namespace TELTATRO.CRUD.MySql;

public class MySQLTableCreator : IMySQLTableCreator
{
    private readonly string _connectionString;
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

        DataTable table = new DataTable();
        // The table name is the type name in plural form, so an entity "Order" gives the table
        // "Orders".
        table.TableName = typeof(T).Name.Pluralize(true);
        // A nullable property becomes a column of its underlying type, so an int? property gives
        // an Int32 column.
        foreach (PropertyDescriptor prop in properties)
            table.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);

        return table;
    }

    public int CreateTable<TEntity>() where TEntity : PersistableEntity
    {
        DataTable table = ConvertToDataTable<TEntity>();
        return CreateTable(table);
    }

    public int CreateTable(DataTable table)
    {
        // Returns 0 without touching the database when there is no table, no table name or no
        // connection string. Otherwise it returns the ExecuteNonQuery result.
        if(table == null)
            return 0;

        if (string.IsNullOrWhiteSpace(table.TableName) ||  string.IsNullOrWhiteSpace(_connectionString))
            return 0;

        _tableName = table.TableName;
        using MySqlConnection connection = new MySqlConnection(_connectionString);
        {
            string dbSourceSql = GetSqlFromDataTable(_tableName, table, _schemaName);
            using MySqlCommand command = new MySqlCommand(dbSourceSql, connection);
            {
                connection.Open();
                int retVal =  command.ExecuteNonQuery();
                return retVal;
            }
        }
    }

    private static string GetSqlFromDataTable(string tableName, DataTable table, string schema)
    {
        StringBuilder sb = new StringBuilder($" CREATE TABLE IF NOT EXISTS {QuoteIdentifier(schema)}.{QuoteIdentifier(tableName)}( ");
        int columnCount = table.Columns.Count;
        int columnIndex = 1;

        foreach (DataColumn column in table.Columns)
        {
            //suport for mysql auto increment
            sb.AppendFormat("{0} {1}", QuoteIdentifier(column.ColumnName), SqlGetType(column));

            // An "Id" column in any letter case, or an AutoIncrement column, gets auto_increment
            // unless it holds Guids. It becomes the primary key only when the table declares none.
            // Example: columns Id (Int32) and Name (String), both allowing nulls, in schema
            // "shop", give " CREATE TABLE IF NOT EXISTS `shop`.`Orders`( `Id` INT NULL
            // auto_increment PRIMARY KEY , `Name` TEXT NULL)".
            if (column.DataType != typeof(Guid) && (column.ColumnName.ToUpper().Equals("ID") || column.AutoIncrement))
                sb.Append(table.PrimaryKey.Length > 0 ? " auto_increment UNIQUE KEY " : " auto_increment PRIMARY KEY ");

            // Adds a comma after every column except the last.
            if (columnCount > columnIndex)
                sb.AppendFormat(", ");
            columnIndex++;
        }

        // A declared key is added as a named constraint, for example CONSTRAINT `PK_Orders`
        // PRIMARY KEY (`Id`).
        if (table.PrimaryKey.Length > 0)
        {
            sb.AppendFormat(", CONSTRAINT {0} PRIMARY KEY (", QuoteIdentifier("PK_" + tableName));
            int pkColCount = table.PrimaryKey.Length;
            columnIndex = 1;
            foreach (DataColumn column in table.PrimaryKey)
            {
                sb.AppendFormat("{0}", QuoteIdentifier(column.ColumnName));
                if (pkColCount > columnIndex)
                    sb.AppendFormat(", ");
                columnIndex++;
            }
            sb.Append(")");
        }

        sb.AppendLine(")");
        return sb.ToString();
    }

    private static string QuoteIdentifier(string identifier)
    {
        // Wraps the name in backticks and doubles any backtick inside it, so "a`b" becomes
        // "`a``b`". A null name gives "``".
        return "`" + identifier?.Replace("`", "``") + "`";
    }

    private static string SqlGetType(object type, int columnSize, bool allowDbNull)
    {
        // Types are matched by their full name. Any type not listed, such as System.Double,
        // throws, and the whole CREATE TABLE call fails.
        var sqlTypeName = type.ToString() switch
        {
            "System.Boolean" => "BIT",
            "System.Byte" => "TINYINT UNSIGNED",
            "System.String" => "TEXT",
            "System.Decimal" => "DECIMAL(18, 10)",
            "System.Int64" => "BIGINT",
            "System.Int32" => "INT",
            "System.DateTime" => "DATETIME",
            "System.Guid" => "VARCHAR(64)",
            _ => throw new Exception($"{type} not implemented.")
        };

        // Nullability follows the column's AllowDBNull setting, so an INT column that allows nulls
        // gives "INT NULL".
        var nullability =  allowDbNull ? " NULL" : " NOT NULL";
        var sqlType = sqlTypeName + nullability;
        return sqlType;
        
    }

    private static string SqlGetType(DataColumn column)
    {
        return SqlGetType(column.DataType, column.MaxLength, column.AllowDBNull);
    }

}
