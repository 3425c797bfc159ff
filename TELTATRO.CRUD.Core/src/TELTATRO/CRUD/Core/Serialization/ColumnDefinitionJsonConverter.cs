using Newtonsoft.Json;
using TELTATRO.CRUD.Core.Columns;

namespace TELTATRO.CRUD.Core.Serialization
{
    /// <summary>
    /// Writes a column definition as its ColumnSpecification and reads it back through
    /// ColumnDefinitionFactory, which rebuilds the same kind of column from the name's markers.
    /// </summary>
    public class ColumnDefinitionJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => typeof(IColumnDefinition).IsAssignableFrom(objectType);

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            var specification = ColumnSpecificationFactory.GetColumnSpecification((IColumnDefinition)value!);
            writer.WriteStartObject();
            writer.WritePropertyName(nameof(ColumnSpecification.Name));
            writer.WriteValue(specification.Name);
            writer.WritePropertyName(nameof(ColumnSpecification.Type));
            writer.WriteValue(specification.Type.FullName);
            writer.WritePropertyName(nameof(ColumnSpecification.IsGenerated));
            writer.WriteValue(specification.IsGenerated);
            writer.WritePropertyName(nameof(ColumnSpecification.IsRequired));
            writer.WriteValue(specification.IsRequired);
            writer.WritePropertyName(nameof(ColumnSpecification.ColumnNumber));
            writer.WriteValue(specification.ColumnNumber);
            writer.WritePropertyName(nameof(ColumnSpecification.MaxLengthAtDataSource));
            writer.WriteValue(specification.MaxLengthAtDataSource);
            writer.WriteEndObject();
        }

        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            var json = Newtonsoft.Json.Linq.JObject.Load(reader);
            var typeName = (string?)json[nameof(ColumnSpecification.Type)] ?? typeof(string).FullName!;
            return ColumnDefinitionFactory.GetColumnDefinition(new ColumnSpecification
            {
                Name = (string)json[nameof(ColumnSpecification.Name)]!,
                Type = Type.GetType(typeName) ?? AppDomain.CurrentDomain.GetAssemblies()
                    .Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null) ?? typeof(string),
                IsGenerated = (bool?)json[nameof(ColumnSpecification.IsGenerated)] ?? false,
                IsRequired = (bool?)json[nameof(ColumnSpecification.IsRequired)] ?? false,
                ColumnNumber = (int?)json[nameof(ColumnSpecification.ColumnNumber)] ?? -1,
                MaxLengthAtDataSource = (long?)json[nameof(ColumnSpecification.MaxLengthAtDataSource)] ?? 0,
            });
        }
    }
}
