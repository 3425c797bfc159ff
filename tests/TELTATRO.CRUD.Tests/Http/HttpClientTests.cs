/*
 * Exercises the HTTP clients against the in-process CRUD service. These are DataListQuery and
 * DataListWrite built on a plain HttpClient, the older UI clients registered through
 * AddCRUDUIDataAccess, and the clients registered with an API key. xUnit creates a new instance
 * for each test, so the constructor reseeds the database and writes from one test do not reach the
 * next. The assertions rely on the three seeded items Bolt (Qty 5), Nut (Qty 2) and Gear (Qty 9),
 * whose quantities sum to 16.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using TELTATRO.Common.ErrorHandling.Exceptions;
using TELTATRO.Common.SimpleLogging.Console;
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.CRUD.DataAccess;
using TELTATRO.CRUD.DataAccess.Exceptions;
using TELTATRO.CRUD.DataAccess.MAUI;
using TELTATRO.CRUD.DataAccess.MAUI.Extensions;
using TELTATRO.CRUD.Tests.MySql;
using TELTATRO.CRUD.UI.DataAccess.Extensions;
using TELTATRO.Data.Core.QueryParameters;
using Xunit;
using Older = TELTATRO.CRUD.UI.DataAccess;

namespace TELTATRO.CRUD.Tests.Http;

public class HttpClientTests
{
    private const string Store = CrudService.Store;
    /// <summary>
    /// This is the id of the seeded Bolt row in http_items.
    /// </summary>
    private static readonly Guid Bolt = Guid.Parse("9a1f0c2e-0000-4000-8000-000000000001");

    public HttpClientTests() => CrudService.Seed();

    /// <summary>
    /// Each call makes a new HttpClient aimed at the shared service, unless another base URL is
    /// passed, as for the key-guarded host.
    /// </summary>
    private static HttpClient Client(string? baseUrl = null) => new() { BaseAddress = new Uri(baseUrl ?? CrudService.BaseUrl) };

    private static IDataListQuery Query() => new DataListQuery(Client(), new ConsoleErrorLogger());

    private static IDataListWrite Write() => new DataListWrite(Client(), new ConsoleErrorLogger());

    /// <summary>
    /// Typed target used both for reading rows and for updating from an object; only Name and Qty
    /// are mapped.
    /// </summary>
    public class Part
    {
        public string Name { get; set; } = "";
        public int Qty { get; set; }
    }

    [Fact]
    public async Task The_query_client_reads_lists_records_queries_scalars_and_procedures()
    {
        var query = Query();
        var columns = await query.GetColumnDefinitions(Store, "http_items");
        // The `[http_owners]` marker in the column name makes Owner come back as a foreign-key
        // column.
        Assert.IsType<ForeignKeyColumnDefinition>(columns.Single(c => c.SimplifiedName == "Owner"));

        Assert.Equal("Bolt", (await query.GetDataList(new DataListItemKey(Store, "http_items", Bolt)))!["Name"]);
        Assert.Equal(3, (await query.GetDataList(Store, "http_items")).Length);
        Assert.Equal("Nut", (await query.GetByFieldValue(Store, "http_items", "FriendlyID", "I-2")).Single()!["Name"]);

        // OR of Qty > 8 (Gear) and Name = Nut gives Nut and then Gear, in table order.
        var filter = new DataListItemsFilter { ExpressionGroup = new ExpressionGroup { Operator = "OR", Expressions = new Expression[]
        {
            new ConstantValueExpression<int> { ColumnName = "Qty", Operator = ">", ValueToCompare = 8 },
            new ConstantValueExpression<string> { ColumnName = "Name", Operator = "=", ValueToCompare = "Nut" },
        } } };
        Assert.Equal(new[] { "Nut", "Gear" }, (await query.GetDataList(Store, "http_items", filter)).Select(r => r!["Name"]));
        Assert.Equal(new[] { 2, 9 }, (await query.GetDataListItems<Part>(Store, "http_items", filter)).Select(p => p.Qty));

        // Rows with Qty > 1, ordered by Qty descending, are Gear 9, Bolt 5 and Nut 2, so offset 1
        // with fetch 1 keeps Bolt.
        var page = await query.GetDataListByQuery(Store, "-select Name,Qty -from http_items -where Qty > 1 -orderby Qty desc -offset 1 -fetch 1");
        Assert.Equal("Bolt", page.Single()!["Name"]);
        // Bolt (5) and Gear (9) are the two rows with Qty >= 5.
        Assert.Equal(2, await query.GetScalar<int>(Store, "-select count(*) -from http_items -where Qty >= 5"));
        // No row has Qty > 100, so max returns null and replaceNullWithText supplies 'none'
        // instead.
        Assert.Equal("none", await query.GetScalar<string>(Store, "-select max(Email) -from http_items -where Qty > 100", replaceNullWithText: "none"));

        var owners = await query.GetQuickViewReferencedItems("http_items", "Owner", Store);
        // Each referenced owner is shown by its FriendlyName, or by its FriendlyID when the name
        // is null, as with bob.
        Assert.Equal(new[] { "Ann Smith", "bob" }, owners.Select(o => o!["FriendlyName"]).OrderBy(n => n));

        Assert.Equal(new[] { "Blue", "Red" }, (await query.GetDefinedListItems(Store, "HttpColour")).Select(i => i!["DefinedListValue"]).OrderBy(v => v));
        Assert.Equal("red", (await query.GetDefinedListItem(Store, "HttpColour", "Red"))!["FriendlyID"]);

        var arguments = new Dictionary<string, object> { ["minQty"] = 5 };
        // minQty 5 selects Bolt and Gear ordered by Qty. The output parameter total sums all three
        // quantities, 5+2+9=16, regardless of minQty.
        Assert.Equal(new object[] { "Bolt", "Gear" }, (await query.ExecuteStoredProcedure(Store, "http_items_from", arguments)).Select(r => r["Name"]));
        var (rows, outputs) = await query.ExecuteStoredProcedureWithOutputParameters(Store, "http_items_from", arguments, new[] { "total" });
        Assert.Equal((2, 16), (rows.Length, Convert.ToInt32(outputs["total"])));
        // The column information follows the procedure's first result set: Name, then Qty typed as
        // int.
        var procedureColumns = await query.GetStoredProcedureColumnInformationsWithDefaults(Store, "http_items_from", arguments);
        Assert.Equal(new[] { "Name", "Qty" }, procedureColumns.Select(c => c.Name));
        Assert.Equal(typeof(int), procedureColumns.Last().ColumnDefinition.Type);
    }

    [Fact]
    public async Task The_write_client_upserts_updates_and_deletes()
    {
        var query = Query();
        var write = Write();
        // A fresh GUID key makes the upsert create a new row instead of changing a seeded one.
        var washer = new DataListItemKey(Store, "http_items", Guid.NewGuid());

        await write.Upsert(washer, (IDictionary<string, object>)new Dictionary<string, object> { ["Name"] = "Washer", ["Qty"] = 1 });
        // Update with a dictionary changes only the field it is given, while Update with a Part
        // sets both mapped fields.
        await write.Update(washer, (IDictionary<string, object>)new Dictionary<string, object> { ["Qty"] = 4 });
        Assert.Equal(4, Convert.ToInt32((await query.GetDataList(washer))!["Qty"]));
        await write.Update(washer, new Part { Name = "Big washer", Qty = 6 });
        Assert.Equal("Big washer", (await query.GetDataList(washer))!["Name"]);

        await write.Delete(washer);
        Assert.Null(await query.GetDataList(washer));
        // DeleteByQuery removes Nut (Qty 2), and the washer is already gone, which leaves Bolt and
        // Gear.
        await write.DeleteByQuery("http_items", Store, "-select * -from http_items -where Qty < 5");
        Assert.Equal(new[] { "Bolt", "Gear" }, (await query.GetDataList(Store, "http_items")).Select(r => r!["Name"]).OrderBy(n => n));
    }

    [Fact]
    public async Task Failures_surface_the_service_message_not_found_and_refused_connections()
    {
        // Bolt already uses this Email, so the unique index UX_Items_Email rejects the row. The
        // client throws FriendlyException carrying the service's readable message.
        var duplicate = await Assert.ThrowsAsync<FriendlyException>(() =>
            Write().Upsert(new DataListItemKey(Store, "http_items", Guid.NewGuid()), (IDictionary<string, object>)new Dictionary<string, object> { ["Email"] = "bolt@x.org" }));
        Assert.Equal("Email must be unique", duplicate.Message);
        // Updating an id that does not exist throws HttpRequestException, whereas reading one
        // returns null further down.
        await Assert.ThrowsAsync<HttpRequestException>(() => Write().Update(new DataListItemKey(Store, "http_items", Guid.NewGuid()), (IDictionary<string, object>)new Dictionary<string, object> { ["Qty"] = 1 }));

        // An unknown column gives a GeneralServiceException whose FriendlyMessage names the
        // column, and an unknown list gives NotFoundServiceException.
        var badQuery = await Assert.ThrowsAsync<GeneralServiceException>(() => Query().GetDataListByQuery(Store, "-select nope -from http_items"));
        Assert.Contains("nope", badQuery.ServiceErrorResponse.FriendlyMessage);
        await Assert.ThrowsAsync<NotFoundServiceException>(() => Query().GetColumnDefinitions(Store, "no_such_list"));
        Assert.Null(await Query().GetDataList(new DataListItemKey(Store, "http_items", Guid.NewGuid())));

        // Nothing is expected to listen on port 1 of loopback, and the older client reports the
        // failed connection as CouldNotConnectException.
        var services = new ServiceCollection().AddCRUDUIDataAccess(o => { o.QueryServiceBaseUrl = "http://127.0.0.1:1"; o.WriteServiceBaseUrl = "http://127.0.0.1:1"; });
        var unreachable = services.BuildServiceProvider().GetRequiredService<Older.IDataListQuery>();
        await Assert.ThrowsAsync<CouldNotConnectException>(() => unreachable.GetDataList(Store, "http_items"));
    }

    [Fact]
    public async Task The_older_ui_client_reads_and_writes_through_its_configured_services()
    {
        var provider = new ServiceCollection().AddCRUDUIDataAccess(o =>
        {
            o.QueryServiceBaseUrl = CrudService.BaseUrl;
            o.WriteServiceBaseUrl = CrudService.BaseUrl;
            o.OperationTimeout = TimeSpan.FromSeconds(30);
        }).BuildServiceProvider();
        // The configured timeout can be read back from the registered CRUDComponentsOptions.
        Assert.Equal(TimeSpan.FromSeconds(30), provider.GetRequiredService<Older.Infrastructure.CRUDComponentsOptions>().OperationTimeout);
        var query = provider.GetRequiredService<Older.IDataListQuery>();
        var write = provider.GetRequiredService<Older.IDataListWrite>();

        // All six declared columns of http_items are counted, _id included.
        Assert.Equal(6, (await query.GetColumnDefinitions(Store, "http_items")).Length);
        Assert.Equal("Bolt", (await query.GetDataList(Store, "http_items", Bolt))!["Name"]);
        Assert.Equal(1, (await query.GetByFieldValue(Store, "http_items", "Name", "Gear")).Length);
        Assert.Equal(3, await query.GetScalarAsync<int>(Store, "-select count(*) -from http_items"));
        Assert.Equal(2, (await query.GetQuickViewReferencedItems("http_items", "Owner", Store)).Length);

        var id = Guid.NewGuid().ToString();
        // The older write API orders its arguments differently per method: Upsert takes list, id,
        // store; Update takes id, store, list; Delete takes list, id, store; DeleteByQuery takes
        // list, store, query.
        await write.Upsert("http_items", id, Store, (IDictionary<string, object>)new Dictionary<string, object> { ["Name"] = "Pin", ["Qty"] = 3 });
        await write.Update(id, Store, "http_items", (IDictionary<string, object>)new Dictionary<string, object> { ["Qty"] = 8 });
        // Pin now has Qty 8 and Gear has 9, hence two rows.
        Assert.Equal(2, (await query.GetDataListByQuery(Store, "-select * -from http_items -where Qty = 8 or Qty = 9")).Length);
        await write.Delete("http_items", id, Store);
        // After Pin and Nut are deleted, Bolt and Gear remain.
        await write.DeleteByQuery("http_items", Store, "-select * -from http_items -where Name = 'Nut'");
        Assert.Equal(2, (await query.GetDataList(Store, "http_items")).Length);
    }

    [Fact]
    public async Task Creates_in_int_id_lists_get_the_next_number_and_a_create_needs_no_id()
    {
        // http_orders has an auto-increment int id and starts with rows 1 and 2.
        MariaDb.Execute("DROP TABLE IF EXISTS http_orders; CREATE TABLE http_orders (`_id` int AUTO_INCREMENT PRIMARY KEY, Item varchar(20)); INSERT INTO http_orders (Item) VALUES ('a'), ('b');");
        // The GUID in the key is expected to be ignored for an int-id list, so this row gets the
        // next number, 3. The older client's upsert with a null id then gets 4.
        await Write().Upsert(new DataListItemKey(Store, "http_orders", Guid.NewGuid()), (IDictionary<string, object>)new Dictionary<string, object> { ["Item"] = "c" });
        var provider = new ServiceCollection().AddCRUDUIDataAccess(o => { o.QueryServiceBaseUrl = CrudService.BaseUrl; o.WriteServiceBaseUrl = CrudService.BaseUrl; }).BuildServiceProvider();
        await provider.GetRequiredService<Older.IDataListWrite>().Upsert("http_orders", null!, Store, (IDictionary<string, object>)new Dictionary<string, object> { ["Item"] = "d" });

        var query = provider.GetRequiredService<Older.IDataListQuery>();
        Assert.Equal(("c", "d"), ((await query.GetDataList(Store, "http_orders", 3))!["Item"], (await query.GetDataList(Store, "http_orders", 4))!["Item"]));
    }

    [Fact]
    public async Task The_api_key_clients_send_the_configured_key()
    {
        // This is a second host that requires the API key k-42, and the shared host is left
        // unaffected.
        var guarded = CrudService.Start("--APIAccessKey=k-42");
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["CRUDDataAccessConfiguration:QueryServiceBaseURL"] = guarded,
            ["CRUDDataAccessConfiguration:WriteServiceBaseURL"] = guarded,
            ["CRUDDataAccessConfiguration:APIKey"] = "k-42",
        }).Build();
        var services = new ServiceCollection().AddSingleton<IConfiguration>(configuration);
        // AddCRUDDataAccessWithAPIKeyOnly reads the base URLs and the key from the
        // CRUDDataAccessConfiguration section. That section is supplied through a
        // ConfigurationManager chained to the in-memory configuration.
        services.AddCRUDDataAccessWithAPIKeyOnly(new ConfigurationManager { Sources = { new Microsoft.Extensions.Configuration.ChainedConfigurationSource { Configuration = configuration } } });
        var query = services.BuildServiceProvider().GetRequiredService<IDataListQuery>();
        Assert.Equal(3, await query.GetScalar<int>(Store, "-select count(*) -from http_items"));

        // The plain client sends no key, so the guarded host refuses it with a
        // GeneralServiceException.
        await Assert.ThrowsAsync<GeneralServiceException>(() => new DataListQuery(Client(guarded), new ConsoleErrorLogger()).GetScalar<int>(Store, "-select count(*) -from http_items"));
    }
}
