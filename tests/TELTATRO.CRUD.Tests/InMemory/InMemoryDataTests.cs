/*
 * Exercises the in-memory data layer. It covers InMemoryDataSource with Guid, string and int ids,
 * and DataList over an in-memory configuration. It also covers the InMemoryDataStore variants that
 * open lists either from a seeder class found by reflection or from sources handed in, and the
 * fake query and write clients built on a store. Seeder.TestList supplies three columns and two
 * rows, one with a fixed _id and one without, and the stores locate it through SeederName and
 * SeederAssembly. Sources are built from connection strings that ConnectionStringBuilder makes
 * from columns, rows and an optional list name.
 */
using TELTATRO.CRUD.Core;
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.CRUD.DataAccess;
using TELTATRO.CRUD.InfrastructureCommon.ExceptionParser;
using TELTATRO.CRUD.InfrastructureForTests;
using TELTATRO.CRUD.InfrastructureForTests.Fakes;
using TELTATRO.CRUD.InfrastructureForTests.WithGuidID;
using TELTATRO.CRUD.InfrastructureForTests.WithStringID;
using TELTATRO.CRUD.Tests.MySql;
using TELTATRO.Data.Core.QueryParameters;
using Xunit;

namespace TELTATRO.CRUD.Tests.InMemory;

public class InMemoryDataTests
{
    /// <summary>Seed lists that the stores find by name: Seeder+Vendors.</summary>
    public static class Seeder
    {
        public static class TestList
        {
            public static readonly ColumnSpecification[] Columns =
            {
                ColumnSpecificationFactory.GetColumnSpecification("Name", typeof(string), true, false),
                ColumnSpecificationFactory.GetColumnSpecification("FriendlyID", typeof(string), false, false),
                ColumnSpecificationFactory.GetColumnSpecification("Qty", typeof(int), false, false),
            };

            public static readonly IDictionary<string, object>[] Items =
            {
                new Dictionary<string, object> { ["_id"] = "0b5e9f3e-6a55-4f57-8f35-1f0b8e0c2a01", ["Name"] = "Bolt", ["FriendlyID"] = "B-1", ["Qty"] = 5 },
                new Dictionary<string, object> { ["Name"] = "Nut", ["FriendlyID"] = "N-1", ["Qty"] = 2 },
            };
        }
    }

    /// <summary>
    /// This is the reflection name of Seeder, where '+' separates a nested class from its
    /// containing class. It has to match if the class is renamed or moved.
    /// </summary>
    private const string SeederName = "TELTATRO.CRUD.Tests.InMemory.InMemoryDataTests+Seeder";
    private const string SeederAssembly = "TELTATRO.CRUD.Tests";

    /// <summary>
    /// Builds a Name/Qty row and adds _id only when one is given, which leaves the source to assign
    /// ids to the other rows.
    /// </summary>
    private static IDictionary<string, object> Row(object? id, string name, int qty)
    {
        var row = new Dictionary<string, object> { ["Name"] = name, ["Qty"] = qty };
        if (id != null) row["_id"] = id;
        return row;
    }

    /// <summary>
    /// Shorthand for one comparison inside a filter expression.
    /// </summary>
    private static ConstantValueExpression<T> Is<T>(string column, string op, T value) => new() { ColumnName = column, Operator = op, ValueToCompare = value };

    [Fact]
    public async Task Sources_built_by_reflection_from_a_configuration_read_and_write_for_each_id_type()
    {
        var columns = Seeder.TestList.Columns;
        var items = new[] { Row(null, "b", 2), Row(null, "a", 3), Row(null, "c", 1) };

        // AddColumns is expected to append _id after the three specified columns.
        var byGuid = new DataList<Guid>(MariaDb.Logger, new InMemoryDataSourceConfiguration(columns, items), new NullDbExceptionParser(), "Parts", null!);
        await byGuid.AddColumns();
        Assert.Equal(new[] { "Name", "FriendlyID", "Qty", "_id" }, byGuid.Columns.Select(c => c.Name));
        // Rows added without an id come back with a Guid id, and UpsertItem then updates that row
        // in place.
        var first = (await byGuid.GetAll()).First();
        Assert.IsType<Guid>(first["_id"]);
        var updated = await byGuid.UpsertItem((Guid)first["_id"], new Dictionary<string, object> { ["Qty"] = 9 });
        Assert.Equal(9, (await byGuid.ReadItem(updated))!["Qty"]);

        // The name given when the connection string is built becomes DataListName.
        var byString = new InMemoryDataSource<string>(ConnectionStringBuilder.BuildInMemoryDataSourceConnectionString(columns, items, "Parts"), true, false);
        Assert.Equal("Parts", byString.DataListName);
        // Sorted by Name descending, the rows read c, b, a. Sorted ascending they read a, b, c, so
        // starting at index 1 and taking one row gives b.
        Assert.Equal(new[] { "c", "b", "a" }, (await byString.GetAll(0, 3, "Name", true)).Select(r => r["Name"]));
        Assert.Equal(new[] { "b" }, (await byString.GetAll(1, 1, "Name")).Select(r => r["Name"]));
        // With string ids, the generated ids are GUID text.
        Assert.True(Guid.TryParse((await byString.GetFirstBy("Name", "a"))!["_id"] as string, out _));

        // Int ids are numbered from 1 in row order, so b=1, a=2 and c=3. The bulk create then gets
        // 4 and 5, and the next single create gets 6.
        var byInt = new InMemoryDataSource<int>(ConnectionStringBuilder.BuildInMemoryDataSourceConnectionString(columns, items), true, false);
        Assert.Equal(new[] { 4, 5 }, await byInt.BulkCreate(new[] { Row(null, "d", 4), Row(null, "e", 5) }));
        Assert.Equal(6, await byInt.Create(Row(null, "f", 6)));
        await byInt.Update(6, new Dictionary<string, object> { ["Name"] = "F" });
        Assert.Equal("F", (await byInt.Read(6))!["Name"]);
        // Creating a row with an id that is already in use throws.
        await Assert.ThrowsAsync<Exception>(() => byInt.Create(Row(6, "dup", 0)));
        await byInt.Delete(1);
        Assert.Null(await byInt.Read(1));
        // After id 1 is deleted, row a still has id 2, and GetAll(column, value) finds it by Name
        // a and by Qty 3 alike.
        Assert.Equal(new object[] { 2 }, (await byInt.GetAll("Name", "a")).Select(r => r["_id"]));
        Assert.Equal(new object[] { 2 }, (await byInt.GetAll("Qty", 3)).Select(r => r["_id"]));

        var filter = new DataListItemsFilter { ExpressionGroup = new ExpressionGroup { Operator = "OR", Expressions = new Expression[] { Is("Name", "=", "a"), Is("Qty", ">=", 5) } } };
        // Name = a (id 2) OR Qty >= 5 (ids 5 and 6) matches three rows in id order.
        // GetEveryNthRecord 2 keeps the first and third of them, ids 2 and 6.
        Assert.Equal(new object[] { 2, 5, 6 }, (await byInt.GetWithFilter(filter)).Select(r => r["_id"]));
        Assert.Equal(3, await byInt.GetCount(filter));
        Assert.Equal(new object[] { 2, 6 }, (await byInt.GetWithFilter(new DataListItemsFilter { GetEveryNthRecord = 2, ExpressionGroup = filter.ExpressionGroup })).Select(r => r["_id"]));

        // A new id follows the highest id given.
        Assert.Equal(7, await byInt.Create(Row(7, "g", 0)));
        Assert.Equal(8, await byInt.Create(Row(null, "h", 0)));
    }

    [Fact]
    public async Task A_source_given_rows_without_ids_gives_them_ids()
    {
        // The list name is the last argument here, and the row without an id gets a non-empty
        // Guid.
        var source = new InMemoryDataSource<Guid>(new IColumnDefinition[] { ColumnDefinitionFactory.GetColumnDefinition("Name", typeof(string), true, 50) }, new[] { Row(null, "x", 1) }, "Loose");
        Assert.NotEqual(Guid.Empty, (await source.GetAll()).Single()["_id"]);
    }

    [Fact]
    public async Task Stores_open_lists_from_a_seeder_class_or_from_the_sources_handed_in()
    {
        // The store opens TestList from the class of that name nested in the seeder and returns
        // the same list object each time it is opened. An unknown name throws
        // NotImplementedException.
        var seeded = new InMemoryDataStore(MariaDb.Logger, SeederName, SeederAssembly);
        var list = await seeded.GetDataList<Guid>("TestList");
        Assert.Equal(2, (await list.GetAll()).Count());
        Assert.Same(list, await seeded.GetDataList<Guid>("TestList"));
        Assert.Equal(new[] { "TestList" }, await seeded.GetDataListNames());
        await Assert.ThrowsAsync<NotImplementedException>(() => seeded.GetDataList<Guid>("Unknown"));

        var source = new InMemoryDataSource<Guid>(ConnectionStringBuilder.BuildInMemoryDataSourceConnectionString(Seeder.TestList.Columns, Seeder.TestList.Items, "Parts"), true, false);
        // A store given sources opens each one under the name in its connection string. Qty is
        // looked up as 5L and still matches the int 5 in the row.
        var handedIn = new InMemoryDataStore(MariaDb.Logger, new[] { source });
        Assert.Equal("Bolt", (await (await handedIn.GetDataList<Guid>("Parts")).GetFirstBy("Qty", 5L))!["Name"]);

        // InMemoryDataStoreOfString opens lists with string ids from the same seeder, and its
        // CreateChangeLogTableIfNotExist returns true.
        var ofString = new InMemoryDataStoreOfString(MariaDb.Logger, SeederName, SeederAssembly);
        var strings = await ofString.GetDataList<string>("TestList");
        Assert.Same(strings, await ofString.GetDataList<string>("TestList"));
        Assert.Equal(new[] { "TestList" }, await ofString.GetDataListNames());
        Assert.True(await ofString.CreateChangeLogTableIfNotExist());

        var codes = new InMemoryDataSource<string>(ConnectionStringBuilder.BuildInMemoryDataSourceConnectionString(Seeder.TestList.Columns, Seeder.TestList.Items, "Codes"), true, false);
        Assert.Equal(2, (await (await new InMemoryDataStoreOfString(MariaDb.Logger, codes).GetDataList<string>("Codes")).GetAll()).Count());
    }

    [Fact]
    public async Task The_fakes_answer_the_calls_the_ui_makes_from_an_in_memory_store()
    {
        var store = new InMemoryDataStore(MariaDb.Logger, SeederName, SeederAssembly);
        // Every call passes the store name 's', and the answers come from the wrapped in-memory
        // store.
        IDataListQuery query = new FakeDataListQuery(store);
        IDataListWrite write = new FakeDataListWrite(store, null!);

        Assert.Contains(await query.GetColumnDefinitions("s", "TestList"), c => c.Name == "Qty");
        Assert.Equal(2, await query.GetScalar<int>("s", "-select count(*) -from TestList"));
        Assert.Equal(2, (await query.GetDataListByQuery("s", "-select * -from TestList")).Length);
        Assert.Equal("Nut", (await query.GetByFieldValue("s", "TestList", "FriendlyID", "N-1")).Single()["Name"]);

        var bolt = new DataListItemKey("s", "TestList", Guid.Parse("0b5e9f3e-6a55-4f57-8f35-1f0b8e0c2a01"));
        // Updating by Bolt's fixed id changes its Qty from 5 to 7.
        await write.Update(bolt, Row(null, "Bolt", 7));
        Assert.Equal(7, (await query.GetDataList(bolt))["Qty"]);

        // with copies the key and swaps in a new id, so the Upsert below adds a row.
        var added = bolt with { ID = Guid.NewGuid() };
        await write.Upsert(added, Row(null, "Washer", 1));
        Assert.Equal("Washer", (await query.GetDataList(added))["Name"]);

        await write.Delete(added);
        Assert.Equal(2, (await query.GetDataList("s", "TestList")).Length);
        // With a filter provider set to FriendlyID N-1, DeleteByQuery is expected to delete only
        // Nut whatever the query text. The write without a provider is expected to delete every
        // row.
        await new FakeDataListWrite(store, new DataGridFilterProvider { FriendlyID = "N-1" }).DeleteByQuery("TestList", "s", "ignored");
        Assert.Equal(new object[] { "Bolt" }, (await query.GetDataList("s", "TestList")).Select(r => r["Name"]));
        await write.DeleteByQuery("TestList", "s", "everything");
        Assert.Empty(await query.GetDataList("s", "TestList"));
    }
}
