/*
 * Runs MySqlDataSource against a real MariaDB table of six orders, which the constructor drops,
 * recreates and seeds. xUnit builds a new instance for each test, so every test starts from the
 * same rows whatever earlier tests wrote. The tests cover column discovery, paging and ordering,
 * lookups, nested filters, every-nth sampling, column selection, UNION ALL over several filters,
 * writes with generated or supplied keys, and transactional batches. Rows come back as
 * dictionaries keyed by column name, and Ids reduces them to their _id values so results compare
 * as arrays.
 */
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.CRUD.MySql;
using TELTATRO.Data.Core.QueryParameters;
using Xunit;

namespace TELTATRO.CRUD.Tests.MySql;

public class MySqlDataSourceTests
{
    private const string Table = "ds_orders";
    private const string Fay = "6f1c2b9e-4d0a-4c57-9a53-2f0e8b7d1a11";

    public MySqlDataSourceTests()
    {
        // Seed rows as (Qty, Shipped) are a1 (1,1), a2 (2,1), a3 (3,3), a4 (4,2), a5 (5,5) and a6
        // (6,1). Rows a1, a3 and a6 share one customer, a2 and a5 share another, and a4 has a
        // customer of its own. Rows a1, a3 and a5 are active.
        MariaDb.Execute($@"DROP TABLE IF EXISTS {Table};
            CREATE TABLE {Table} (`_id` varchar(64) PRIMARY KEY, FriendlyID varchar(64), Customer varchar(64), Qty int NOT NULL, Shipped int NOT NULL, Price decimal(10,2), Active bit);
            INSERT INTO {Table} VALUES ('a1','O-1','Ann',1,1,10.50,1),('a2','O-2','Bob',2,1,20,0),('a3','O-3','Ann',3,3,30,1),('a4','O-4','Cid',4,2,40,0),('a5','O-5','Bob',5,5,50,1),('a6','O-6','Ann',6,1,60,0);");
    }

    private static MySqlDataSource<string> Source() => new(new MySqlDataSourceConfiguration(Table, MariaDb.ConnectionString), MariaDb.Logger);

    private static ConstantValueExpression<T> Is<T>(string column, string op, T value) => new() { ColumnName = column, Operator = op, ValueToCompare = value };

    private static string[] Ids(IEnumerable<IDictionary<string, object>> rows) => rows.Select(r => (string)r["_id"]).ToArray();

    [Fact]
    public async Task Reads_page_order_and_look_up_rows()
    {
        var source = Source();
        var columns = (await source.GetColumns()).ToList();
        Assert.Equal(new[] { "_id", "FriendlyID", "Customer", "Qty", "Shipped", "Price", "Active" }, columns.Select(c => c.Name));
        // _id is reported as a generated column, which fits Create filling it in when it is
        // missing. A bit column comes back as a nullable bool.
        Assert.IsType<GeneratedColumnDefinition>(columns[0]);
        Assert.Equal(typeof(bool?), columns[6].Type);

        // Qty descending gives a6, a5, a4 and so on; offset 1 skips a6 and limit 2 keeps a5 and
        // a4.
        Assert.Equal(new[] { "a5", "a4" }, Ids(await source.GetAll(offset: 1, limit: 2, orderByColumn: "Qty", useDescendingOrder: true)));
        Assert.Equal(new[] { "a1", "a3", "a6" }, Ids(await source.GetAll("Customer", "Ann")));
        Assert.Equal("a2", (await source.GetFirstBy("Customer", "Bob"))!["_id"]);
        // A value that matches no row yields null rather than an exception.
        Assert.Null(await source.GetFirstBy("Customer", "Zed"));

        var row = (await source.Read("a1"))!;
        Assert.Equal((10.5m, true, "Ann"), ((decimal)row["Price"], (bool)row["Active"], (string)row["Customer"]));
        Assert.Equal(6, await source.GetCount());
        // An unknown column name is rejected with a plain Exception, not answered with an empty
        // result.
        await Assert.ThrowsAsync<Exception>(() => source.GetAll("Nope", "x"));
    }

    [Fact]
    public async Task Filters_combine_and_or_groups_column_comparisons_and_sampling()
    {
        var source = Source();
        var filter = new DataListItemsFilter
        {
            ExpressionGroup = new ExpressionGroup
            {
                Operator = "AND",
                Expressions = new Expression[]
                {
                    Is("Qty", ">=", 2),
                    new ExpressionGroup { Operator = "OR", Expressions = new Expression[] { Is("Customer", "=", "Ann"), Is("Customer", "=", "Bob") } },
                },
            },
        };
        // Qty >= 2 drops a1 and the OR group drops a4, leaving a2, a3, a5 and a6. Offset and limit
        // of 0 and 0 return every match, and the count of 4 agrees.
        Assert.Equal(new[] { "a2", "a3", "a5", "a6" }, Ids(await source.GetWithFilter(filter, 0, 0)));
        Assert.Equal(4, await source.GetCount(filter));

        // A ColumnValueExpression compares two columns of the same row: Qty = Shipped holds for a1
        // (1,1), a3 (3,3) and a5 (5,5). This group sets no Operator and holds a single expression.
        var sameAsShipped = new DataListItemsFilter { ExpressionGroup = new ExpressionGroup { Expressions = new Expression[] { new ColumnValueExpression<int> { ColumnName = "Qty", Operator = "=", ColumnNameToCompare = "Shipped" } } } };
        Assert.Equal(new[] { "a1", "a3", "a5" }, Ids(await source.GetWithFilter(sameAsShipped, 0, 0)));
        // Qty > Shipped picks the other three rows, a2, a4 and a6; the long type argument is
        // accepted just as int is.
        var moreThanShipped = new DataListItemsFilter { ExpressionGroup = new ExpressionGroup { Expressions = new Expression[] { new ColumnValueExpression<long> { ColumnName = "Qty", Operator = ">", ColumnNameToCompare = "Shipped" } } } };
        Assert.Equal(new[] { "a2", "a4", "a6" }, Ids(await source.GetWithFilter(moreThanShipped, 0, 0)));

        // Every second record in Qty order is the 2nd, 4th and 6th, that is a2, a4 and a6.
        // GetCount applies the same sampling and gives 3.
        var everySecond = new DataListItemsFilter { GetEveryNthRecord = 2, GetEveryNthRecordOrderingColumnName = "Qty" };
        Assert.Equal(new[] { "a2", "a4", "a6" }, Ids(await source.GetWithFilter(everySecond, 0, 0, "Qty")));
        Assert.Equal(3, await source.GetCount(everySecond));
        // Sampling follows the filter: of the active rows a1, a3 and a5, every second one is a3
        // alone.
        var activeEverySecond = new DataListItemsFilter { GetEveryNthRecord = 2, ExpressionGroup = new ExpressionGroup { Expressions = new Expression[] { Is("Active", "=", true) } } };
        Assert.Equal(new[] { "a3" }, Ids(await source.GetWithFilter(activeEverySecond, 0, 0)));
        Assert.Equal(1, await source.GetCount(activeEverySecond));

        // Passing column names limits each row to those keys, in the order given.
        var selected = (await source.GetWithFilter(filter, new[] { "_id", "Qty" })).First();
        Assert.Equal(new[] { "_id", "Qty" }, selected.Keys);

        // The union joins the four rows of filter with a4 from the second filter. Result order is
        // not fixed, so the ids are sorted before comparing.
        var union = await source.GetUnionAllWithFilter(new[] { filter, new DataListItemsFilter { ExpressionGroup = new ExpressionGroup { Expressions = new Expression[] { Is("Customer", "=", "Cid") } } } });
        Assert.Equal(new[] { "a2", "a3", "a4", "a5", "a6" }, Ids(union).OrderBy(i => i));
        // A sampled filter and a plain one can share one union: a2, a4 and a6 plus a1, a3 and a5
        // cover all six rows, both with and without a column list.
        var sampledAndNot = new[] { everySecond, sameAsShipped };
        Assert.Equal(new[] { "a1", "a2", "a3", "a4", "a5", "a6" }, Ids(await source.GetUnionAllWithFilter(sampledAndNot)).OrderBy(i => i));
        Assert.Equal(new[] { "a1", "a2", "a3", "a4", "a5", "a6" }, Ids(await source.GetUnionAllWithFilter(sampledAndNot, new[] { "_id" })).OrderBy(i => i));
    }

    [Fact]
    public async Task Filters_name_columns_with_markers_through_valid_parameter_names()
    {
        // The column names carry the markers <3,5> and [bars_dept]. The filter still has to reach
        // them by their full names even though these characters cannot appear in a parameter name.
        MariaDb.Execute("DROP TABLE IF EXISTS ds_staff; CREATE TABLE ds_staff (`_id` varchar(64) PRIMARY KEY, `Salary<3,5>` int, `Dept[bars_dept]` varchar(20));"
            + "INSERT INTO ds_staff VALUES ('s1', 10, 'x'), ('s2', 30, 'y'), ('s3', 50, 'y');");
        var source = new MySqlDataSource<string>(new MySqlDataSourceConfiguration("ds_staff", MariaDb.ConnectionString), MariaDb.Logger);
        var filter = new DataListItemsFilter { ExpressionGroup = new ExpressionGroup { Operator = "AND", Expressions = new Expression[] { Is("Salary<3,5>", ">", 20), Is("Dept[bars_dept]", "=", "y") } } };
        // Salary > 20 keeps s2 and s3, and both of them are in dept y.
        Assert.Equal(new[] { "s2", "s3" }, Ids(await source.GetWithFilter(filter, 0, 0)));
    }

    [Fact]
    public async Task Writes_create_update_and_delete_rows()
    {
        var source = Source();
        // Create with no _id fills in a new GUID string and returns it.
        var id = await source.Create(new Dictionary<string, object> { ["Customer"] = "Dee", ["Qty"] = 7, ["Shipped"] = 0, ["Active"] = true });
        Assert.True(Guid.TryParse(id, out _));
        Assert.Equal("Dee", (await source.Read(id))!["Customer"]);

        // Returned ids keep the input order: the first is generated and the second is the supplied
        // _id.
        var ids = await source.BulkCreate(new[]
        {
            new Dictionary<string, object> { ["Customer"] = "Eve", ["Qty"] = 8, ["Shipped"] = 0, ["Price"] = 1.25m },
            new Dictionary<string, object> { ["_id"] = Fay, ["Customer"] = "Fay", ["Qty"] = 9, ["Shipped"] = 0 },
        });
        Assert.Equal(Fay, ids[1]);
        // The decimal(10,2) column keeps the price as 1.25.
        Assert.Equal(1.25m, (decimal)(await source.Read(ids[0]))!["Price"]);

        // An _id among the values does not move the key, so the row is still read under the
        // supplied key.
        await source.Update(Fay, new Dictionary<string, object> { ["Customer"] = "Fig", ["_id"] = "ignored" });
        Assert.Equal("Fig", (await source.Read(Fay))!["Customer"]);

        // Delete takes a SELECT that yields the ids to remove. Count: 6 seeded + 1 + 2 created =
        // 9, minus a1, a3 and a6 = 6.
        await source.Delete($"SELECT `_id` FROM {Table} WHERE Customer = 'Ann'");
        Assert.Equal(6, await source.GetCount());
    }

    [Fact]
    public async Task Int_ids_come_from_auto_increment()
    {
        // An int key with AUTO_INCREMENT makes the source take its ids from the database.
        MariaDb.Execute("DROP TABLE IF EXISTS ds_counters; CREATE TABLE ds_counters (`_id` int AUTO_INCREMENT PRIMARY KEY, Name varchar(20));");
        var source = new MySqlDataSource<int>(new MySqlDataSourceConfiguration("ds_counters", MariaDb.ConnectionString), MariaDb.Logger);
        Assert.Equal(1, await source.Create(new Dictionary<string, object> { ["Name"] = "one" }));
        // The supplied _id 99 is ignored and the next auto-increment value, 2, is returned.
        Assert.Equal(2, await source.Create(new Dictionary<string, object> { ["_id"] = 99, ["Name"] = "two" }));
        Assert.Equal("two", (await source.Read(2))!["Name"]);

        await source.BulkCreate(new[] { new Dictionary<string, object> { ["Name"] = "three" }, new Dictionary<string, object> { ["Name"] = null! } });
        // GetAll returns the rows in insert order here, and a null value is stored and read back
        // as null.
        Assert.Equal(new object?[] { "one", "two", "three", null }, (await source.GetAll()).Select(r => r["Name"]));
    }

    [Fact]
    public async Task ExecuteSQL_runs_statements_in_one_transaction()
    {
        var source = Source();
        // The UPDATE touches a1, a3 and a6, so 3 rows. The SELECT reports -1 affected, and its
        // scalar is 21 + 3 × 10 = 51.
        var (affected, scalars) = await source.ExecuteSQL(new[] { $"UPDATE {Table} SET Qty = Qty + 10 WHERE Customer = 'Ann'", $"SELECT SUM(Qty) FROM {Table}" });
        Assert.Equal(new[] { 3, -1 }, affected);
        Assert.Equal(51m, Convert.ToDecimal(scalars[0]));

        // The second statement fails, so the first UPDATE is rolled back with it: a4 keeps Qty 4
        // instead of 0.
        await Assert.ThrowsAnyAsync<Exception>(() => source.ExecuteSQL(new[] { $"UPDATE {Table} SET Qty = 0", "UPDATE no_such_table SET x = 1" }));
        Assert.Equal(4, (int)(await source.Read("a4"))!["Qty"]);
    }
}
