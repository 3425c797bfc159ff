/*
 * Keeps one shared set of Json.NET settings that every serialization helper here uses unless the
 * caller passes other settings. Populate adds the string-enum, column-definition and decimal
 * converters, keeps DateTime kinds on round trip, and writes type names where needed, resolved
 * through the known-types binder. Null input becomes null or the type's default before Json.NET is
 * called, and JsonEquals compares two values by their serialized text.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace System
{
    public static class JsonExtensions
    {
        /// <summary>
        /// Static and settable, so replacing it changes the result of every helper here that is
        /// called without explicit settings.
        /// </summary>
        public static JsonSerializerSettings DefaultSettings { get; set; } = Populate(new JsonSerializerSettings());

        /// <summary>
        /// Mutates and returns the instance it is given; calling it twice on one object adds each
        /// converter a second time.
        /// </summary>
        public static JsonSerializerSettings Populate(this JsonSerializerSettings settings)
        {
            settings.Converters.Add(new StringEnumConverter());
            settings.Converters.Add(new TELTATRO.CRUD.Core.Serialization.ColumnDefinitionJsonConverter());
            settings.Converters.Add(new TELTATRO.CRUD.Core.Serialization.DecimalJsonConverter());
            settings.DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind;
            // Auto writes a $type entry only where the runtime type differs from the declared
            // type, and reading such entries goes through the binder set next.
            settings.TypeNameHandling = TypeNameHandling.Auto;
            settings.SerializationBinder = new TELTATRO.CRUD.Core.Serialization.KnownTypesSerializationBinder();
            return settings;
        }

        public static string ToJson(this object source, JsonSerializerSettings? settings = null)
        {
            if (source == null)
                return null;

            return JsonConvert.SerializeObject(source, settings ?? DefaultSettings);
        }

        public static string ToJson(this object source) 
        {
            if (source == null)
                return null;

            return JsonConvert.SerializeObject(source, DefaultSettings);
        }

        public static object? FromJson(this string? source, JsonSerializerSettings? settings = null)
        {
            if (source == null)
                return null;

            return JsonConvert.DeserializeObject(source, settings ?? DefaultSettings);
        }

        public static object? FromJson(this string? source, Type type, JsonSerializerSettings? settings = null)
        {
            if (source == null)
                return null;

            return JsonConvert.DeserializeObject(source, type, settings ?? DefaultSettings);
        }

        public static T? FromJson<T>(this string? source, JsonSerializerSettings? settings = null)
        {
            if (source == null)
                return default;

            return JsonConvert.DeserializeObject<T>(source, settings ?? DefaultSettings);
        }

        /// <summary>
        /// Uses only the given converter and not DefaultSettings, so the enum, decimal and
        /// type-name handling set up in Populate does not apply here.
        /// </summary>
        public static T? FromJson<T>(this string? source, JsonConverter jsonConverter)
        {
            if (source == null)
                return default;

            return JsonConvert.DeserializeObject<T>(source, jsonConverter);
        }

        /// <summary>
        /// Two nulls count as equal because both give null text; otherwise the comparison is on
        /// exact text, so it depends on property order and converter output.
        /// </summary>
        public static bool JsonEquals<T>(this T? original, T? other) => string.Equals(original.ToJson(), other.ToJson());
    }
}
