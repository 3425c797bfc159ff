/*
 * Registers the editing helpers as singletons, so one instance serves the whole application,
 * together with the browser local storage service; the builder overload forwards to the
 * service-collection overload.
 */
using Blazored.LocalStorage;
using TELTATRO.CRUD.UI.Components.EditFields;
using TELTATRO.CRUD.UI.Components.Validators;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace TELTATRO.CRUD.UI.Components.Extensions;

public static class ServicesExtensions
{
    public static void AddCRUDUIDependencies(this IServiceCollection services)
    {
        services.AddSingleton<IHTMLInputTypeProvider, HTMLInputTypeProvider>();
        services.AddSingleton<IFieldDefinitionFactory, FieldDefinitionFactory>();
        services.AddSingleton<IEditFieldValidator, EditFieldValidator>();
        services.AddBlazoredLocalStorage();
    }

    /// <summary>
    /// For hosts that set up services through IHostApplicationBuilder.
    /// </summary>
    public static void AddCRUDUIDependencies(this IHostApplicationBuilder builder)
    {
        builder.Services.AddCRUDUIDependencies();
    }
}
