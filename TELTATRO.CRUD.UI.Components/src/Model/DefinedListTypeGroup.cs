/*
 * Immutable record pairing a label with a read-only list of options.
 */
namespace TELTATRO.CRUD.UI.Components.Model;

public record DefinedListTypeGroup(string Label, IReadOnlyList<DefinedListTypeOption> Options);
