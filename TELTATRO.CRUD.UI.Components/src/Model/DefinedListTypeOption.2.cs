namespace TELTATRO.CRUD.UI.Components.Model;

/// <summary>
/// Represents a defined list type option for use in dropdowns and similar UI components
/// </summary>
/// <param name="Label">the display label for the defined list type option</param>
/// <param name="DefinedListType">the "true" underlying defined list type</param>
/// <param name="AdditionalColumns">a comma-delimited set of additional columns to retrieve and return via the JSON API for a given item</param>
public record DefinedListTypeOption(string Label, string DefinedListType, string? AdditionalColumns = null);
