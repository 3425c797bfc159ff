using Microsoft.JSInterop;

namespace TELTATRO.CRUD.UI.Components.JsModules
{
    /// <summary>
    /// Provides a base class for managing the lifetime of a JavaScript module loaded via interop, and enables invocation of 
    /// JavaScript methods defined in that module from .NET code.
    /// </summary>
    /// <remarks>JsModule is an abstract base class intended to simplify loading and disposing of JavaScript
    /// module references in Blazor applications. Derived classes must specify the path to their associated module by
    /// overriding the ModulePath property. All methods are asynchronous and safe to call from Blazor component
    /// lifecycles. Instances of this class are not thread-safety and should not be shared between multiple components or
    /// threads.</remarks>
    internal abstract class JsModule : IAsyncDisposable
    {
        protected IJSObjectReference _module = null!;

        public JsModule(IJSRuntime jsRuntime)
        {
            _jsRuntime = jsRuntime;
        }

        private readonly IJSRuntime _jsRuntime;

        public abstract string ModulePath { get; }

        /// <summary>
        /// Asynchronously loads the JavaScript module used by the component, if it has not already been loaded.
        /// </summary>
        /// <remarks>This method should be called before interacting with any JavaScript functionality
        /// provided by the component’s module. If the module has already been loaded, this method completes
        /// immediately without performing any additional work.</remarks>
        public async Task LoadJsModule()
        {
            if (_module is not null)
            {
                return;
            }

            _module = await _jsRuntime.InvokeAsync<IJSObjectReference>("import", ModulePath);
        }

        /// <summary>
        /// Disposes of the JsModule instance if it has been initialized, releasing resources used by the underlying JavaScript
        /// module.
        /// </summary>
        /// <remarks>This method should be called when the JsModule instance is no longer needed to
        /// ensure that unmanaged resources are properly released. If the instance has not been initialized, the method has
        /// no effect. After disposal, further use of the JsModule instance is not supported.</remarks>
        public async ValueTask DisposeAsync()
        {
            if (_module is null)
            {
                return;
            }

            try
            {
                await _module.DisposeAsync();
            }
            catch (JSDisconnectedException) // Circuits can often be disconnected so just swallow this exception
            {
            }
        }
    }
}
