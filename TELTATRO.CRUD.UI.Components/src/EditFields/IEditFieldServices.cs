using TELTATRO.CRUD.Core.Columns;

namespace TELTATRO.CRUD.UI.Components.EditFields;

/// <summary>
/// Picks an input type that a column of the given type can hold.
/// </summary>
public interface IHTMLInputTypeProvider
{
    DataInputType GetValidHTMLInputType(string fieldName, DataInputType preferredInputType, Type columnType);
}

/// <summary>
/// Builds the definition of an edit field from a field specification and the list's columns.
/// </summary>
public interface IFieldDefinitionFactory
{
    FieldDefinition Create(string visibleField, IColumnDefinition[] columnDefinitions);
    FieldDefinition Create(IColumnDefinition columnDefinition);
}
