/*
 * Base for wrappers around an imported browser script: subclasses name the script through
 * ModulePath and call functions on _module. LoadJsModule imports the script once, lets concurrent
 * callers share one pending import, and allows a retry after a failure. DisposeAsync waits for any
 * pending import before releasing the module reference.
 */
using Microsoft.JSInterop;
using System;
using System.Threading.Tasks;

namespace TELTATRO.CRUD.UI.Components.JsModules;

internal abstract class JsModule : IAsyncDisposable
{
    /// <summary>
    /// Null until an import finishes; subclasses dereference it directly.
    /// </summary>
    protected IJSObjectReference? _module;
    private readonly IJSRuntime _jsRuntime;

    // The shared load task. Represented separately from _module because concurrent callers must await the same
    // initialization rather than observing a partially assigned module reference.
    private Task? _loadTask;

    public JsModule(IJSRuntime jsRuntime)
    {
        _jsRuntime = jsRuntime;
    }

    public abstract string ModulePath { get; }
    /// <summary>
    /// Loads a JavaScript module by path, and stores the pointer to the JS module in
    /// this wrapper class to be accessed by other functions in this wrapper
    /// </summary>
    public async Task LoadJsModule()
    {
        if (_module is not null)
        {
            return; // If it's not null this module has already been loaded, so just return.
        }

        // No task yet, so set the task. Otherwise carry on with the task in store.
        var load = _loadTask ?? (_loadTask = ImportModule());

        try
        {
            await load;
        }
        catch
        {
            // Reset only the task we awaited; a retry starts from the last successful module reference.
            if (ReferenceEquals(_loadTask, load))
            {
                _loadTask = null;
            }
            throw;
        }
    }

    private async Task ImportModule()
    {
        // _module is assigned only after the import resolves, which is the condition the fast path
        // in LoadJsModule checks.
        _module = await _jsRuntime.InvokeAsync<IJSObjectReference>(
                    "import", ModulePath);
    }

    /// <summary>
    /// Waits for any pending load and disposes the loaded module. A failed import and a
    /// disconnected circuit are ignored; other dispose failures are rethrown.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        Task? load = _loadTask;
        // Clearing the task first means a later LoadJsModule starts a fresh import instead of
        // reusing this one.
        _loadTask = null;
        if (load is not null)
        {
            try
            {
                await load;
            }
            catch
            {
                // A failed import has no module reference to dispose. The failure is deliberately not rethrown
                // from disposal; the caller can still inspect the original LoadJsModule path when it needs to.
            }
        }

        IJSObjectReference? module = _module;
        _module = null;
        if (module is not null)
        {
            try
            {
                await module.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
                // Expected during Blazor Server circuit teardown and browser reloads. Every other
                // dispose failure is a real bug and must not be swallowed.
            }
        }
    }
}
