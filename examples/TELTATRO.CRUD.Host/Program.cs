// A short host in place of the shell that loads Blicks: it creates the CRUD Blick, lets it register
// its services, lists its navigation and widgets, routes to its pages and places its form
// components on pages over a data list of the CRUD service stand-in. What a shell would provide is
// registered here as plain stand-ins (HostAuthenticationStateProvider, the message publisher).
using Microsoft.AspNetCore.Components.Authorization;
using TELTATRO.Blicks.Contracts;
using TELTATRO.CRUD.Host;
using TELTATRO.CRUD.Host.Components;
using TELTATRO.CRUD.UI.Components;

var builder = WebApplication.CreateBuilder(args);
// Serves the framework's and the component library's static files from the build, in any environment.
builder.WebHost.UseStaticWebAssets();
IBlick blick = new CRUDBlick();
blick.ConfigureServices(builder.Services);
builder.Services.AddSingleton(blick);
builder.Services.AddScoped<AuthenticationStateProvider, HostAuthenticationStateProvider>();
builder.Services.AddSingleton(typeof(TELTATRO.Messaging.Core.ServiceBus.IMessagePublisher<>), typeof(TELTATRO.Messaging.Core.ServiceBus.InMemoryMessagePublisher<>));
builder.Services.AddRazorComponents().AddInteractiveServerComponents();

var app = builder.Build();
// Serves the files written under wwwroot at run time (the grid's CSV exports), in any environment.
app.UseStaticFiles();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(typeof(CRUDBlick).Assembly);
app.Run();
