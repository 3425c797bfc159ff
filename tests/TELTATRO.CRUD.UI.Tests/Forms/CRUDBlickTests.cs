/*
 * Checks how a host shell takes up CRUDBlick, which registers its services, offers a nav entry and
 * a widget, and routes to a page. Host builds a provider from in-memory settings plus whatever
 * ConfigureServices registers. The first test resolves the data clients with and without the
 * CRUDBlick query and write URLs; with URLs set, it writes a row through the write client and
 * reads it back through the query client. The second test checks the nav and widget data, then
 * registers the same services into the bUnit container and renders the showcase page, changing its
 * three demo inputs.
 */
using System.Reflection;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using TELTATRO.CRUD.DataAccess;
using TELTATRO.CRUD.Tests.Http;
using TELTATRO.CRUD.Tests.MySql;
using TELTATRO.CRUD.UI.Components;
using TELTATRO.CRUD.UI.Components.EditFields;
using TELTATRO.CRUD.UI.Components.Pages;
using TELTATRO.CRUD.UI.Components.Validators;
using Xunit;
using Http = TELTATRO.CRUD.DataAccess.MAUI;

namespace TELTATRO.CRUD.UI.Tests.Forms;

/// <summary>The CRUD Blick as a host shell loads it: its services, navigation, widget and page.</summary>
public class CRUDBlickTests : BunitContext
{
    /// <summary>
    /// IConfiguration is registered before ConfigureServices runs, so the registrations have the
    /// CRUDBlick settings to pick their clients from. An empty dictionary gives the not-configured
    /// clients. The caller disposes the provider.
    /// </summary>
    private static ServiceProvider Host(Dictionary<string, string?> settings)
    {
        var services = new ServiceCollection().AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(settings).Build());
        new CRUDBlick().ConfigureServices(services);
        return services.BuildServiceProvider();
    }

    [Fact]
    public async Task ConfigureServices_registers_the_form_services_and_the_data_clients_for_the_configured_urls()
    {
        using var blank = Host(new());
        Assert.Equal("NotConfiguredDataListQuery", blank.GetRequiredService<IDataListQuery>().GetType().Name);
        Assert.Equal("NotConfiguredDataListWrite", blank.GetRequiredService<IDataListWrite>().GetType().Name);
        Assert.NotNull(blank.GetRequiredService<IFieldDefinitionFactory>());
        Assert.NotNull(blank.GetRequiredService<IEditFieldValidator>());

        // The table is dropped and recreated so the upsert below writes into an empty forms_blick
        // with the columns the clients expect.
        MariaDb.Execute("DROP TABLE IF EXISTS forms_blick; CREATE TABLE forms_blick (`_id` varchar(64) PRIMARY KEY, FriendlyID varchar(64), Name varchar(64));");
        // The settings get the service address without its trailing slash, and the clients must
        // still reach the service with it.
        var baseUrl = CrudService.BaseUrl.TrimEnd('/');
        using var configured = Host(new() { ["CRUDBlick:QueryAPIBaseURL"] = baseUrl, ["CRUDBlick:WriteAPIBaseURL"] = baseUrl });
        var query = Assert.IsType<Http.DataListQuery>(configured.GetRequiredService<IDataListQuery>());
        var write = Assert.IsType<Http.DataListWrite>(configured.GetRequiredService<IDataListWrite>());
        // A fresh Guid matches no stored row, so Upsert inserts one and the read returns exactly
        // the Name written.
        var key = new DataListItemKey(CrudService.Store, "forms_blick", Guid.NewGuid());
        await write.Upsert(key, (IDictionary<string, object>)new Dictionary<string, object> { ["Name"] = "Blick" });
        Assert.Equal("Blick", (await query.GetDataList(key))!["Name"]);
    }

    [Fact]
    public async Task The_blick_offers_its_nav_entry_widget_and_a_showcase_page_whose_fields_update()
    {
        var blick = new CRUDBlick();
        var nav = Assert.Single(blick.GetNavItems());
        var entry = Assert.Single(nav.Children!);
        Assert.Equal(("CRUD", "CRUD Components", "/crud/showcase"), (nav.Title, entry.Title, entry.Href));
        var widget = Assert.Single(blick.GetWidgets());
        Assert.Equal(typeof(CRUDShowcase), widget.Type);
        Assert.Equal("TELTATRO.CRUD.UI.Components.Pages", widget.Type.Namespace);
        // The widget's route template must equal the nav entry's Href, so the menu link opens the
        // page the widget renders.
        Assert.Equal(entry.Href, widget.Type.GetCustomAttribute<RouteAttribute>()!.Template);

        // Loose mode makes unplanned JavaScript calls from the page return defaults instead of
        // failing the render.
        JSInterop.Mode = JSRuntimeMode.Loose;
        // An empty configuration gives ConfigureServices no URLs, so the page renders without any
        // data service behind it.
        Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().Build());
        blick.ConfigureServices(Services);
        var page = Render<CRUDShowcase>();
        // Runs a fresh query on each call, so it reads the markup as it stands after each change.
        string[] Values() => page.FindAll("p.mt-2 strong").Select(s => s.TextContent).ToArray();

        Assert.Equal("TELTATRO CRUD Components", page.Find("h3").TextContent);
        Assert.Equal(new[] { "Ada", "36", "True" }, Values());
        await page.Find("#demoText").ChangeAsync("Grace");
        await page.Find("#demoNumber").ChangeAsync("42");
        await page.Find("#demoBool").ChangeAsync(false);
        Assert.Equal(new[] { "Grace", "42", "False" }, Values());
    }
}
