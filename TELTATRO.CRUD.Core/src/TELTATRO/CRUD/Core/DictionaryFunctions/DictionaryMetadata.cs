namespace TELTATRO.CRUD.Core.DictionaryFunctions;

/// <summary>
/// Builds a per-key type map and a zeroed seed row from a set of dictionary rows.
/// </summary>
public class DictionaryMetadata
{
	public Dictionary<string, object?> SeedRow { get; set; }
	public Dictionary<string, Type> TypeRow { get; set; }

	public DictionaryMetadata(IEnumerable<IDictionary<string, Object>> rows)
	{
		TypeRow = new Dictionary<string, Type>();
		SeedRow = new Dictionary<string, object?>();

		//getting a row, any row, to use as key source
		if (!rows.Any()) return;

		foreach (var row in rows)
		{
			foreach (var kvp in row)
			{
				// The first non-null value fixes a key's type; keys that are null in every row get
				// no type and are left out of the seed.
				if (kvp.Value != null && !string.IsNullOrEmpty(kvp.Key) && !TypeRow.ContainsKey(kvp.Key))
				{
					var valueType = kvp.Value.GetType();
					TypeRow.Add(kvp.Key, valueType);
				}
			}
		}

		//setting up flat keys, and resetting the values with default values
		foreach (var kvp in rows.First())
		{
			if (TypeRow.ContainsKey(kvp.Key))
			{
				SeedRow.Add(kvp.Key, GetDefaultValue(TypeRow[kvp.Key]));
			}
		}
	}
	
	private object? GetDefaultValue(Type t)
	{
		if (t.IsValueType)
			return Activator.CreateInstance(t);

		return null;
	}
}
