// Stand-in for the CRUD REST service that the HTTP clients of 008/009/010 call (it is not in this
// repository). It answers the routes those clients call, computing the answers with the project's
// own MySQL data layer: each data store name maps to a MySqlDataStore by the setting
// DataStores:{name} (a MySQL connection string). Errors answer a ServiceErrorResponse; a missing
// item, list or store answers an empty 404.
using System.Data;
using System.Text.RegularExpressions;
using MySqlConnector;
using TELTATRO.Common.ErrorHandling;
using TELTATRO.Common.SimpleLogging.Console;
using TELTATRO.CRUD.Core;
using TELTATRO.CRUD.Core.Columns;
using TELTATRO.CRUD.Core.ExceptionParser;
using TELTATRO.CRUD.Core.Extensions;
using TELTATRO.CRUD.InfrastructureCommon.ExceptionParser;
using TELTATRO.CRUD.MySql;
using TELTATRO.CRUD.MySql.ExceptionParser;
using TELTATRO.Data.Core.QueryParameters;

namespace TELTATRO.CRUD.Service;

public static class CrudServiceHost
{
    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        builder.Services.AddDbExceptionParser().AddMySqlParser(t =>
        {
            t.UniqueErrorTemplate = "{0} must be unique";
            t.CombinationUniqueErrorTemplate = "The combination of {0} must be unique";
        });
        // With an APIAccessKey set, a call needs it in its accessKey header (or a user with the CRUD scope or role).
        var apiAccessKey = builder.Configuration["APIAccessKey"];
        if (!string.IsNullOrEmpty(apiAccessKey)) builder.Services.AddCrudAuthentication();
        var app = builder.Build();
        var settings = app.Configuration.GetSection("DataStores");
        var parsers = app.Services.GetRequiredService<IDbExceptionParserProvider>();
        var logger = new ConsoleErrorLogger();

        string Connection(string ds) => settings[ds] ?? throw new NotFound();
        MySqlDataStore Store(string ds) => new(logger, parsers, ds, Connection(ds), "");
        async Task<IDataList<string>> List(string ds, string dl)
        {
            if (!(await Store(ds).GetDataListNames()).Contains(dl, StringComparer.OrdinalIgnoreCase)) throw new NotFound();
            return await Store(ds).GetDataList<string>(dl);
        }
        // A list whose _id is an int (AUTO_INCREMENT) is opened with int ids, any other with text ids; an
        // id that is no number names no row of an int-id list, so an upsert there adds one with the next number.
        async Task<(dynamic List, dynamic? Id)> Item(string ds, string dl, string? id)
        {
            var list = await List(ds, dl);
            var idType = list.Columns.GetColumnDefinitionForSimplifiedName("_id", true)?.Type;
            if (idType != typeof(int) && idType != typeof(int?)) return (list, id);
            return (await Store(ds).GetDataList<int>(dl), int.TryParse(id, out var number) ? number : 0);
        }
        async Task<object> Upsert(string ds, string dl, string? id, HttpRequest request)
        {
            var (list, key) = await Item(ds, dl, id);
            return await list.UpsertItem(key, await Body<Dictionary<string, object>>(request));
        }

        app.Use(async (context, next) =>
        {
            try { await next(context); }
            catch (NotFound) { context.Response.StatusCode = 404; }
            catch (Exception ex)
            {
                var friendly = ex is UniqueKeyViolationException ? ex : ex.GetBaseException();
                context.Response.StatusCode = 500;
                context.Response.ContentType = "application/json";
                await context.Response.WriteAsync(new ServiceErrorResponse
                {
                    FriendlyMessage = friendly.Message,
                    DebugMessage = ex.ToString(),
                    Timestamp = DateTime.UtcNow,
                    Source = ex.Source,
                }.ToJson());
            }
        });

        // Each store's change-log tables, as the service keeps them.
        app.Lifetime.ApplicationStarted.Register(() => Task.Run(async () =>
        {
            foreach (var ds in settings.GetChildren()) await Store(ds.Key).CreateChangeLogTableIfNotExist();
        }));

        app.MapRecordFiles();
        var api = app.MapGroup("");
        if (!string.IsNullOrEmpty(apiAccessKey)) api.RequireAuthorization("CRUD");
        const string Lists = "catalogs/{ds}/datalists";
        api.MapGet(Lists + "/{dl}/columns", async (string ds, string dl) =>
            Json((await List(ds, dl)).Columns.Select(ColumnSpecificationFactory.GetColumnSpecification)));
        api.MapGet(Lists + "/{dl}/{id}", async (string ds, string dl, string id) =>
        {
            var (list, key) = await Item(ds, dl, id);
            return Json(await list.ReadItem(key) ?? throw new NotFound());
        });
        api.MapGet(Lists + "/{dl}", async (string ds, string dl) => Json(await (await List(ds, dl)).GetAll()));
        api.MapPost(Lists + "/find/ByQuery", async (string ds, HttpRequest request) =>
            Json(await Query(Connection(ds), Sql((await Body<QueryBody>(request)).Query))));
        api.MapPost(Lists + "/{dl}/find/byfilter", async (string ds, string dl, HttpRequest request) =>
            Json(await (await List(ds, dl)).GetAll(await Body<DataListItemsFilter>(request))));
        api.MapGet(Lists + "/{dl}/find/{field}/{value}", async (string ds, string dl, string field, string value) =>
            Json(await (await List(ds, dl)).GetAll(field, value)));
        api.MapGet(Lists + "/{dl}/foreignkey/{column}", async (string ds, string dl, string column) =>
            Json(await ((await List(ds, dl)).GetFirstOrDefaultColumn<IForeignKeyColumnDefinition>(column) ?? throw new NotFound())
                .GetAll<string>(Store(ds))));
        api.MapPost("scalar/{ds}", async (string ds, HttpRequest request) =>
        {
            var body = await Body<QueryBody>(request);
            await using var connection = await Open(Connection(ds));
            var value = await new MySqlCommand(Sql(body.Query), connection).ExecuteScalarAsync();
            object? result = value is null or DBNull ? body.ReplaceNullWithText
                : body.ValueFormat is null ? value : string.Format($"{{0:{body.ValueFormat}}}", value);
            return Json(new Dictionary<string, object?> { ["result"] = result });
        });
        api.MapPost("catalogs/{ds}/storedprocedure/execute", async (string ds, HttpRequest request) =>
            Json((await Call(Connection(ds), await Body<ProcedureBody>(request))).Rows));
        api.MapPost("catalogs/{ds}/storedprocedure/execute/v2", async (string ds, HttpRequest request) =>
        {
            var (rows, outputs) = await Call(Connection(ds), await Body<ProcedureBody>(request));
            return Json(new { ListResult = rows, OutputValues = outputs });
        });
        api.MapGet("catalogs/{ds}/storedprocedure/columns/{sp}", async (string ds, string sp) =>
            Json(await ProcedureColumns(Connection(ds), sp, new Dictionary<string, object>())));
        api.MapPost("catalogs/{ds}/storedprocedure/columns/{sp}", async (string ds, string sp, HttpRequest request) =>
            Json(await ProcedureColumns(Connection(ds), sp, await Body<Dictionary<string, object>>(request))));

        api.MapDelete(Lists + "/{dl}/{id}", async (string ds, string dl, string id) =>
        {
            var (list, key) = await Item(ds, dl, id);
            await list.DeleteItem(key);
        });
        api.MapPost(Lists + "/{dl}/delete/ByQuery", async (string ds, string dl, HttpRequest request) =>
            await (await List(ds, dl)).DeleteItems(Sql((await Body<QueryBody>(request)).Query)));
        api.MapPost(Lists + "/{dl}/{id}", (string ds, string dl, string id, HttpRequest request) => Upsert(ds, dl, id, request));
        api.MapPost(Lists + "/{dl}", (string ds, string dl, HttpRequest request) => Upsert(ds, dl, null, request));
        api.MapPut(Lists + "/{dl}/{id}", async (string ds, string dl, string id, HttpRequest request) =>
        {
            var (list, key) = await Item(ds, dl, id);
            if (await list.ReadItem(key) == null) throw new NotFound();
            await list.UpsertItem(key, await Body<Dictionary<string, object>>(request));
        });
        return app;
    }

    private sealed class NotFound : Exception;

    private sealed record QueryBody(string Query, string? ValueFormat, string? ReplaceNullWithText);

    private sealed record ProcedureBody(string StoredProcedureName, Dictionary<string, object>? Arguments, string[]? OutputParameters);

    private static IResult Json(object value) => Results.Content(value.ToJson(), "application/json");

    private static async Task<T> Body<T>(HttpRequest request) =>
        (await new StreamReader(request.Body).ReadToEndAsync()).FromJson<T>() ?? throw new BadHttpRequestException("A body is needed");

    private static async Task<MySqlConnection> Open(string connectionString)
    {
        var connection = new MySqlConnection(connectionString);
        await connection.OpenAsync();
        return connection;
    }

    /// <summary>
    /// The query text of the UI's QueryBuilder as MySQL: "-select S -from L -where W -orderby O
    /// -offset N -fetch M" gives "SELECT S FROM `L` WHERE W ORDER BY O LIMIT M OFFSET N".
    /// </summary>
    public static string Sql(string query)
    {
        // Column names with the project's markers ("Owner[Users]", "Salary<3,5>") are quoted for MySQL;
        // quoted texts and names stay as they are.
        var parts = Regex.Split(" " + query, @"\s-(select|from|where|orderby|offset|fetch)\s", RegexOptions.IgnoreCase)
            .Skip(1).Chunk(2).ToDictionary(p => p[0].ToLowerInvariant(), p => Regex.Replace(p[1].Trim(), @"'(?:[^']|'')*'|`[^`]*`|\w+(?:\[[^\]]*\]|<\d+,\d+>)+",
                m => m.Value[0] is '\'' or '`' ? m.Value : $"`{m.Value}`"));
        if (!parts.TryGetValue("select", out var select) || !parts.TryGetValue("from", out var from))
            throw new ArgumentException($"A query needs -select and -from: {query}");

        var sql = $"SELECT {select} FROM {MySqlIdentifierHelper.EscapeColumnOrTableName(from)}";
        // The UI writes yes/no as 'True'/'False' (a text that MySQL would read as 0); a bit column compares with 1/0.
        if (parts.TryGetValue("where", out var where))
            sql += " WHERE " + Regex.Replace(where, @"=\s*'(True|False)'", m => m.Groups[1].Value.Equals("True", StringComparison.OrdinalIgnoreCase) ? "= 1" : "= 0", RegexOptions.IgnoreCase);
        if (parts.TryGetValue("orderby", out var orderBy)) sql += $" ORDER BY {orderBy}";
        if (parts.TryGetValue("fetch", out var fetch)) sql += $" LIMIT {int.Parse(fetch)}";
        if (parts.TryGetValue("offset", out var offset)) sql += $" OFFSET {int.Parse(offset)}";
        return sql;
    }

    private static async Task<List<Dictionary<string, object?>>> Read(MySqlDataReader reader)
    {
        var rows = new List<Dictionary<string, object?>>();
        while (await reader.ReadAsync())
            rows.Add(Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName, i => reader.IsDBNull(i) ? null : reader.GetValue(i)));
        return rows;
    }

    private static async Task<List<Dictionary<string, object?>>> Query(string connectionString, string sql)
    {
        await using var connection = await Open(connectionString);
        await using var reader = await new MySqlCommand(sql, connection).ExecuteReaderAsync();
        return await Read(reader);
    }

    /// <summary>
    /// Runs the procedure (CALL) with its parameters by name: arguments fill the inputs (NULL where
    /// none is given) and the requested output parameters are read back after it.
    /// </summary>
    private static async Task<(List<Dictionary<string, object?>> Rows, Dictionary<string, object?> Outputs)> Call(string connectionString, ProcedureBody body)
    {
        await using var connection = await Open(connectionString);
        var command = await Procedure(connection, body.StoredProcedureName, body.Arguments ?? new());
        List<Dictionary<string, object?>> rows;
        await using (var reader = await command.ExecuteReaderAsync())
            rows = await Read(reader);
        return (rows, (body.OutputParameters ?? Array.Empty<string>()).ToDictionary(name => name,
            name => command.Parameters.Cast<MySqlParameter>().Single(p => p.ParameterName.TrimStart('@').Equals(name, StringComparison.OrdinalIgnoreCase)).Value is { } v and not DBNull ? v : null));
    }

    private static async Task<MySqlCommand> Procedure(MySqlConnection connection, string name, IDictionary<string, object> arguments)
    {
        var command = new MySqlCommand(name, connection) { CommandType = CommandType.StoredProcedure };
        await Task.Run(() => MySqlCommandBuilder.DeriveParameters(command));
        var byName = new Dictionary<string, object>(arguments, StringComparer.OrdinalIgnoreCase);
        foreach (MySqlParameter parameter in command.Parameters)
            if (parameter.Direction != ParameterDirection.Output)
                parameter.Value = byName.TryGetValue(parameter.ParameterName.TrimStart('@'), out var value) ? value : DBNull.Value;
        return command;
    }

    /// <summary>The columns of the procedure's result, learned by running it with the given arguments.</summary>
    private static async Task<IEnumerable<TELTATRO.Data.Core.DataSource.ColumnInformation>> ProcedureColumns(string connectionString, string name, IDictionary<string, object> arguments)
    {
        await using var connection = await Open(connectionString);
        await using var reader = await (await Procedure(connection, name, arguments)).ExecuteReaderAsync();
        return (await reader.GetColumnSchemaAsync()).Select(c => new TELTATRO.Data.Core.DataSource.ColumnInformation(c.ColumnName, c.DataTypeName ?? "", c.AllowDBNull ?? true,
            c.ColumnSize, (byte?)c.NumericPrecision, (byte?)c.NumericScale,
            ColumnDefinitionFactory.GetColumnDefinition(c.ColumnName, c.DataType ?? typeof(object), !(c.AllowDBNull ?? true), c.ColumnSize, c.ColumnOrdinal ?? -1))).ToList();
    }
}
