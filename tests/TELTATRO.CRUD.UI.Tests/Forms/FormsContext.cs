using Bunit;
using Bunit.TestDoubles;
using Microsoft.Extensions.DependencyInjection;
using TELTATRO.Common.Logging;
using TELTATRO.Common.SimpleLogging.Console;
using TELTATRO.CRUD.DataAccess;
using TELTATRO.CRUD.Tests.Http;
using TELTATRO.CRUD.Tests.MySql;
using TELTATRO.CRUD.UI.Components.Extensions;
using Http = TELTATRO.CRUD.DataAccess.MAUI;

namespace TELTATRO.CRUD.UI.Tests.Forms;

/// <summary>
/// A host for 006's form components as an app would set one up: the editing helpers, a console
/// logger, a signed-in user, and the 009 HTTP clients over the CRUD service stand-in (MariaDB).
/// The clients are made on first use, so tests that need no data start no service.
/// </summary>
public abstract class FormsContext : BunitContext
{
    protected const string Store = CrudService.Store;
    protected static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);

    protected readonly BunitAuthorizationContext Auth;

    protected FormsContext()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddCRUDUIDependencies();
        Services.AddSingleton<IErrorLogger>(new ConsoleErrorLogger());
        Services.AddSingleton<IDataListQuery>(_ => Query);
        Services.AddSingleton<IDataListWrite>(_ => new Http.DataListWrite(Client(), new ConsoleErrorLogger()));
        Auth = AddAuthorization();
        Auth.SetAuthorized("tester");
    }

    protected static IDataListQuery Query => new Http.DataListQuery(Client(), new ConsoleErrorLogger());

    private static HttpClient Client() => new() { BaseAddress = new Uri(CrudService.BaseUrl) };

    protected static void Sql(string sql) => MariaDb.Execute(sql);

    protected static Task<IDictionary<string, object>?> Row(string list, Guid id) =>
        Query.GetDataList(new DataListItemKey(Store, list, id));
}
