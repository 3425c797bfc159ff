/*
 * Computes a friendly ID for a raw row by creating a blank TEntity, copying matching row values
 * onto its writable properties by reflection, and reading back the entity's FriendlyID. Conversion
 * unwraps nullable types, accepts enums as names or numbers and GUIDs as text, and quietly skips
 * any value that fails to convert.
 */
using TELTATRO.Data.Core;

namespace TELTATRO.CRUD.Core.Compliance;

public class EntityFriendlyIDCalculator<TEntity> : IFriendlyIDCalculator
        where TEntity : PersistableEntity, new()
{
    /// <summary>
    /// Always empty, so the calculator declares no source columns up front and instead uses
    /// whatever keys rowData holds.
    /// </summary>
    public IEnumerable<string> SourceColumnKeys => Enumerable.Empty<string>();

    public string CalculateFriendlyID(IDictionary<string, object> rowData)
    {
        var entity = new TEntity();

        // Populate entity from rowData dictionary
        PopulateEntityFromRowData(entity, rowData);

        // Calculate and return FriendlyID
        return entity.FriendlyID;
    }

    private void PopulateEntityFromRowData(TEntity entity, IDictionary<string, object> rowData)
    {
        var entityType = typeof(TEntity);

        foreach (var kvp in rowData)
        {
            // Keys must match property names exactly, since GetProperty is case-sensitive by
            // default; unmatched keys, read-only properties and null values leave the property at
            // its default.
            var property = entityType.GetProperty(kvp.Key);
            if (property != null && property.CanWrite && kvp.Value != null)
            {
                try
                {
                    // Handle type conversion if needed
                    var propertyType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                    // For an int? property the target is int; for an enum property, text such as
                    // "High" is parsed by name while a number such as 2 goes through
                    // Enum.ToObject.
                    var convertedValue = propertyType.IsEnum
                        ? (kvp.Value is string enumText ? Enum.Parse(propertyType, enumText) : Enum.ToObject(propertyType, kvp.Value))
                        : propertyType == typeof(Guid) && kvp.Value is string guidText
                            ? Guid.Parse(guidText)
                            : Convert.ChangeType(kvp.Value, propertyType);
                    property.SetValue(entity, convertedValue);
                }
                catch
                {
                    // Skip properties that can't be set (wrong type, read-only, etc.)
                    // This keeps the calculator tolerant of incomplete rowData
                }
            }
        }

    }
}
