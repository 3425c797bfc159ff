/*
 * Registers the stateless edit-field and validation helpers as singletons, plus Blazored local
 * storage. The host-builder overload forwards to the same list. HTMLInputTypeProvider needs an
 * IErrorLogger, which this method does not register itself.
 */
using TELTATRO.CRUD.UI.Components.EditFields;
using TELTATRO.CRUD.UI.Components.Validators;
using Blazored.LocalStorage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace TELTATRO.CRUD.UI.Components.Extensions;

public static class ServicesExtensions
{
	public static void AddCRUDUIDependencies(this IServiceCollection services)
	{
		_ = services.AddSingleton<IHTMLInputTypeProvider, HTMLInputTypeProvider>();
		_ = services.AddSingleton<IFieldDefinitionFactory, FieldDefinitionFactory>();
		_ = services.AddSingleton<IEmailValidator, BasicEmailValidator>();
		_ = services.AddSingleton<IEditFieldValidator, EditFieldValidator>();
		_ = services.AddBlazoredLocalStorage();
	}

	public static void AddCRUDUIDependencies(this IHostApplicationBuilder builder)
	{
		builder.Services.AddCRUDUIDependencies();
	}
}
