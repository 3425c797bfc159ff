/*
 * Tests MySqlDataStore, which opens the tables of a MariaDB database as data lists, and
 * MySQLTableCreator, which makes tables from a DataTable or from an entity type. Store registers a
 * MySQL exception parser with two message templates through dependency injection. Unique-key
 * errors on writes therefore come back as UniqueKeyViolationException with a readable message.
 * Each test drops and recreates the tables it uses.
 */
using System.Data;
using Microsoft.Extensions.DependencyInjection;
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.CRUD.Core.ExceptionParser;
using TELTATRO.CRUD.InfrastructureCommon.ExceptionParser;
using TELTATRO.CRUD.MySql;
using TELTATRO.CRUD.MySql.ExceptionParser;
using TELTATRO.Data.Core;
using Xunit;

namespace TELTATRO.CRUD.Tests.MySql;

public class MySqlDataStoreTests
{
    /// <summary>
    /// The ID column that follows Name and Capacity is not declared here, so it comes from the base
    /// type.
    /// </summary>
    public class Warehouse : PersistableEntityMinimal
    {
        public string Name { get; set; } = "";
        public int Capacity { get; set; }
    }

    private static MySqlDataStore Store()
    {
        var services = new ServiceCollection();
        // {0} receives the field name of the violated index, so UX_People_Email yields "Email must
        // be unique".
        services.AddDbExceptionParser().AddMySqlParser(t =>
        {
            t.UniqueErrorTemplate = "{0} must be unique";
            t.CombinationUniqueErrorTemplate = "{0} must be unique together";
        });
        var parsers = services.BuildServiceProvider().GetRequiredService<IDbExceptionParserProvider>();
        return new MySqlDataStore(MariaDb.Logger, parsers, "Sales", MariaDb.ConnectionString, "ACME");
    }

    [Fact]
    public async Task A_table_opens_as_a_data_list_whose_writes_go_through_the_exception_parser()
    {
        MariaDb.Execute(@"DROP TABLE IF EXISTS st_people;
            CREATE TABLE st_people (`_id` varchar(64) PRIMARY KEY, FriendlyID varchar(64), Email varchar(100), `Salary<3,5>` int, UNIQUE INDEX UX_People_Email (Email));");
        var store = Store();
        Assert.Contains("st_people", await store.GetDataListNames());

        var people = await store.GetDataList<string>("st_people");
        // Opened with the defaults, the list leaves out the Salary<3,5> column.
        Assert.Equal(new[] { "_id", "FriendlyID", "Email" }, people.Columns.Select(c => c.SimplifiedName));
        // Passing 3 as the third argument makes the marked column visible, named Salary once its
        // marker is stripped.
        var payroll = await store.GetDataList<string>("st_people", false, 3);
        Assert.Contains(payroll.Columns, c => c.SimplifiedName == "Salary");

        var ann = Guid.NewGuid().ToString();
        // The first upsert inserts. The second carries only FriendlyID, so it updates that field
        // and leaves Email and the salary as they were, as the payroll read shows.
        await people.UpsertItem(ann, new Dictionary<string, object> { ["FriendlyID"] = "ann", ["Email"] = "ann@x.org", ["Salary<3,5>"] = 100 });
        await people.UpsertItem(ann, new Dictionary<string, object> { ["FriendlyID"] = "Ann" });
        Assert.Equal("Ann", (await people.ReadItem(ann))!["FriendlyID"]);
        // A list that hides a column also leaves that column out of the rows it reads.
        Assert.False((await people.ReadItem(ann))!.ContainsKey("Salary<3,5>"));
        Assert.Equal(100, (await payroll.GetFirstBy("Email", "ann@x.org"))!["Salary<3,5>"]);

        // A second row with the same email breaks UX_People_Email. The parser turns the MySQL
        // error into this exception and fills the template with Email.
        var duplicate = await Assert.ThrowsAsync<UniqueKeyViolationException>(() =>
            people.UpsertItem(Guid.NewGuid().ToString(), new Dictionary<string, object> { ["FriendlyID"] = "bob", ["Email"] = "ann@x.org" }));
        Assert.Equal("Email must be unique", duplicate.Message);

        await people.DeleteItem(ann);
        Assert.Null(await people.ReadItem(ann));
        // A missing table throws a plain Exception; with true as the second argument the call
        // throws NotImplementedException instead.
        await Assert.ThrowsAsync<Exception>(() => store.GetDataList<string>("st_missing"));
        await Assert.ThrowsAsync<NotImplementedException>(() => store.GetDataList<string>("st_missing", true));
    }

    [Fact]
    public async Task The_change_log_tables_are_created_under_the_names_the_readers_use()
    {
        var store = Store();
        // Both calls return true, so a table that already exists counts as success.
        Assert.True(await store.CreateChangeLogTableIfNotExist());
        Assert.True(await store.CreateChangeLogTableIfNotExist());
        // The change log list opens under the same constant name its readers use and has a
        // RecordID column; the snapshot table is created beside it.
        var changeLog = await store.GetDataList<string>(TELTATRO.CRUD.Core.Compliance.ChangeLogConstants.ChangeLogDataListName);
        Assert.Contains(changeLog.Columns, c => c.Name == "RecordID");
        Assert.Contains(TELTATRO.CRUD.Core.Compliance.ChangeLogConstants.SnapshotDataListName, await store.GetDataListNames());
    }

    [Fact]
    public async Task Tables_are_created_from_a_data_table_and_from_an_entity_type()
    {
        MariaDb.Execute("DROP TABLE IF EXISTS st_regions; DROP TABLE IF EXISTS Warehouses; DROP TABLE IF EXISTS st_levels;");
        // The creator needs the database name, which is read from the connection string.
        var database = new MySqlConnector.MySqlConnectionStringBuilder(MariaDb.ConnectionString).Database;
        var creator = new MySQLTableCreator(MariaDb.ConnectionString, database);

        var regions = new DataTable("st_regions");
        var id = regions.Columns.Add("ID", typeof(int));
        id.AllowDBNull = false;
        regions.Columns.Add("Name", typeof(string));
        regions.Columns.Add("Opened", typeof(DateTime));
        regions.PrimaryKey = new[] { id };
        // ID is an int primary key that disallows nulls. The inserts below give no ID, and the
        // count of two rows shows that the IDs were generated.
        creator.CreateTable(regions);
        MariaDb.Execute("INSERT INTO st_regions (Name) VALUES ('North'), ('South');");
        Assert.Equal(2, await new MySqlDataSource<int>(new MySqlDataSourceConfiguration("st_regions", MariaDb.ConnectionString), MariaDb.Logger).GetCount());

        // An ID with no primary key still gets a key for its auto_increment; a byte is a small number.
        var levels = new DataTable("st_levels");
        levels.Columns.Add("ID", typeof(int)).AllowDBNull = false;
        levels.Columns.Add("Level", typeof(byte));
        creator.CreateTable(levels);
        MariaDb.Execute("INSERT INTO st_levels (Level) VALUES (7), (200);");
        Assert.Equal(2, await new MySqlDataSource<int>(new MySqlDataSourceConfiguration("st_levels", MariaDb.ConnectionString), MariaDb.Logger).GetCount());

        // The table is named with the plural Warehouses, and declared properties come before the
        // inherited ID.
        creator.CreateTable<Warehouse>();
        var columns = await new MySqlDataSource<string>(new MySqlDataSourceConfiguration("Warehouses", MariaDb.ConnectionString), MariaDb.Logger).GetColumns();
        Assert.Equal(new[] { "Name", "Capacity", "ID" }, columns.Select(c => c.Name));
        // A double column makes CreateTable throw, so no table is created.
        Assert.Throws<Exception>(() => creator.CreateTable(new DataTable("st_bad") { Columns = { { "Ratio", typeof(double) } } }));
    }
}
