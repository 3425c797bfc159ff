using System.Globalization;
using Newtonsoft.Json;

namespace TELTATRO.CRUD.Core.Serialization
{
    /// <summary>
    /// Reads a decimal from a JSON number or a numeric string (invariant culture) and writes it as a number.
    /// </summary>
    public class DecimalJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(decimal) || objectType == typeof(decimal?);

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer) => writer.WriteValue((decimal?)value);

        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null || (reader.TokenType == JsonToken.String && string.IsNullOrWhiteSpace((string?)reader.Value)))
            {
                if (objectType == typeof(decimal?)) return null;
                throw new JsonSerializationException($"Cannot convert an empty value to decimal at {reader.Path}");
            }
            return Convert.ToDecimal(reader.Value, CultureInfo.InvariantCulture);
        }
    }
}
