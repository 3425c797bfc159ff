using Bunit;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using TELTATRO.Common.Logging;
using TELTATRO.Common.SimpleLogging.Console;
using TELTATRO.CRUD.DataAccess;
using TELTATRO.CRUD.DataAccess.MAUI;
using TELTATRO.CRUD.Tests.Http;
using TELTATRO.CRUD.Tests.MySql;
using TELTATRO.CRUD.UI.Components;
using TELTATRO.CRUD.UI.Components.Extensions;
using TELTATRO.CRUD.UI.Components.Messaging;
using TELTATRO.Messaging.Core.ServiceBus;
using Xunit;

namespace TELTATRO.CRUD.UI.Tests.Grid;

/// <summary>
/// 006's DataGrid as a host runs it: the 009 HTTP clients against the CRUD service stand-in on
/// MariaDB, Blazored local storage over bUnit's JS interop, the CRUD notification publisher.
/// </summary>
public abstract class GridTestContext : BunitContext
{
    protected const string Store = CrudService.Store;
    protected static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);

    protected readonly InMemoryMessagePublisher<CRUDOperationNotification> Publisher = new();
    /// <summary>The web root the grid writes CSV exports under (made by the export itself).</summary>
    protected readonly string WebRoot = Path.Combine(Path.GetTempPath(), "grid-web-" + Guid.NewGuid().ToString("N"));

    protected GridTestContext()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        AddAuthorization().SetAuthorized("tester");
        var client = new HttpClient { BaseAddress = new Uri(CrudService.BaseUrl) };
        Services.AddSingleton<IErrorLogger>(new ConsoleErrorLogger());
        Services.AddSingleton<IDataListQuery>(new DataListQuery(client, new ConsoleErrorLogger()));
        Services.AddSingleton<IDataListWrite>(new DataListWrite(client, new ConsoleErrorLogger()));
        Services.AddSingleton<IMessagePublisher<CRUDOperationNotification>>(Publisher);
        Services.AddSingleton<IWebHostEnvironment>(new WebRootEnvironment(WebRoot));
        Services.AddCRUDUIDependencies();
    }

    /// <summary>Makes the table grid_{name} with an _id, FriendlyID, Name, Qty and Colour, holding these rows.</summary>
    protected static string Table(string name, params (string Name, int Qty, string Colour)[] rows)
    {
        var table = "grid_" + name;
        var values = string.Join(",", rows.Select((r, i) => $"('{Guid.NewGuid()}','F-{i + 1}','{r.Name}',{r.Qty},'{r.Colour}')"));
        MariaDb.Execute($@"DROP TABLE IF EXISTS {table};
            CREATE TABLE {table} (`_id` varchar(64) PRIMARY KEY, FriendlyID varchar(64), Name varchar(64), Qty int, Colour varchar(32));
            {(rows.Length == 0 ? "" : $"INSERT INTO {table} VALUES {values};")}");
        return table;
    }

    protected static string[] Names(string table, string orderBy = "Name") => Query($"SELECT Name FROM {table} ORDER BY {orderBy}");

    protected static string[] Query(string sql)
    {
        using var connection = new MySqlConnector.MySqlConnection(MariaDb.ConnectionString);
        connection.Open();
        using var reader = new MySqlConnector.MySqlCommand(sql, connection).ExecuteReader();
        var values = new List<string>();
        while (reader.Read()) values.Add(Convert.ToString(reader.GetValue(0))!);
        return values.ToArray();
    }

    /// <summary>
    /// Renders DataGrid&lt;Guid&gt; over the table (editable; the FriendlyID rule only when asked)
    /// and waits until its rows are drawn.
    /// </summary>
    protected IRenderedComponent<DataGrid<Guid>> Grid(string table, Action<ComponentParameterCollectionBuilder<DataGrid<Guid>>>? more = null, bool friendlyIDRule = false)
    {
        var cut = Render<DataGrid<Guid>>(p =>
        {
            p.Add(g => g.DataStoreName, Store);
            p.Add(g => g.DataListName, table);
            p.Add(g => g.ShouldDataGridEnforceFriendlyIDConvention, friendlyIDRule);
            p.Add(g => g.MessagePublisher, Publisher);
            more?.Invoke(p);
        });
        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll("tr.e-row td")), Wait);
        Settle(cut);
        return cut;
    }

    /// <summary>
    /// Waits until the markup has stopped changing (the grid reads again when its columns arrive
    /// and after each action), so that a found element is still the one on screen when clicked.
    /// </summary>
    protected static void Settle(IRenderedComponent<DataGrid<Guid>> cut)
    {
        var deadline = DateTime.UtcNow + Wait;
        string? markup = null;
        while (markup != cut.Markup && DateTime.UtcNow < deadline)
        {
            markup = cut.Markup;
            Thread.Sleep(150);
        }
    }

    /// <summary>The text of the column's cells, row by row (the column found by its header text).</summary>
    protected static string[] Column(IRenderedComponent<DataGrid<Guid>> cut, string header)
    {
        var index = cut.FindAll("tr:first-child th.e-headercell").Select(h => h.TextContent.Trim().TrimEnd('▲', '▼').Trim()).ToList().IndexOf(header);
        Assert.True(index >= 0, $"No column '{header}'");
        return cut.FindAll("tr.e-row").Select(r => r.Children[index].TextContent.Trim()).ToArray();
    }

    private sealed class WebRootEnvironment(string webRoot) : IWebHostEnvironment
    {
        public string WebRootPath { get; set; } = webRoot;
        public IFileProvider WebRootFileProvider { get; set; } = new NullFileProvider();
        public string ApplicationName { get; set; } = "grid-tests";
        public IFileProvider ContentRootFileProvider { get; set; } = new NullFileProvider();
        public string ContentRootPath { get; set; } = webRoot;
        public string EnvironmentName { get; set; } = "Development";
    }
}
