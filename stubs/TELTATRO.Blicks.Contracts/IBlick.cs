// Stand-in for the maker's TELTATRO.Blicks.Contracts (the contract between a Blick plug-in and the
// host shell that loads it), written from 006's caller CRUDBlick.cs.
using Microsoft.Extensions.DependencyInjection;

namespace TELTATRO.Blicks.Contracts
{
    /// <summary>
    /// A plug-in that a host shell loads: it names itself, registers its services in the host's
    /// container, and offers navigation entries and widgets for the host to show.
    /// </summary>
    public interface IBlick
    {
        string Name { get; }
        string Version { get; }
        string Group { get; }

        void ConfigureServices(IServiceCollection services);

        IEnumerable<BlickNavItem> GetNavItems();

        IEnumerable<BlickWidget> GetWidgets();
    }

    /// <summary>
    /// A navigation entry: its text, the address it leads to (none for a pure group), an icon name,
    /// and the entries nested under it.
    /// </summary>
    public record BlickNavItem(string Title, string? Href = null, string? Icon = null, IEnumerable<BlickNavItem>? Children = null);

    /// <summary>A widget the host can render: its title and the component type to render.</summary>
    public record BlickWidget(string Title, Type Type);
}
