// Stand-in for the maker's TELTATRO.Data.Core (Dictionaries.SafeDictionaryValues), which is not
// available. Written from how the callers in this repo use it; only the members they call.
using System.Globalization;

namespace TELTATRO.Data.Core.Dictionaries
{
    /// <summary>
    /// Reads values out of record dictionaries without throwing. A null dictionary, a missing key,
    /// a null value and DBNull all give the type's default (null for the nullable results, "" for
    /// strings, 0 for ints). A value that is present is really converted to the asked type, e.g. a
    /// Guid from its text, an int from a long or a string, a bool from "true" or 1. A value that
    /// cannot be converted also gives the default, unless throwOnInvalidValue is true.
    /// </summary>
    public static class SafeDictionaryValues
    {
        /// <summary>The raw value under key, with DBNull turned into null.</summary>
        public static object GetSafeObjectValue(this IDictionary<string, object> dictionary, string key)
        {
            if (dictionary == null || key == null)
                return null;

            if (!dictionary.TryGetValue(key, out var value))
                return null;

            return value is DBNull ? null : value;
        }

        public static T GetSafeObjectValue<T>(this IDictionary<string, object> dictionary, string key, bool throwOnInvalidValue = false)
        {
            var value = dictionary.GetSafeObjectValue(key);
            if (value == null)
                return default;

            return TryConvert(value, typeof(T), out var converted)
                ? (T)converted
                : InvalidValue<T>(key, value, throwOnInvalidValue);
        }

        /// <summary>The value as text, "" when there is none.</summary>
        public static string GetSafeStringValue(this IDictionary<string, object> dictionary, string key)
        {
            var value = dictionary.GetSafeObjectValue(key);
            return Convert.ToString(value, CultureInfo.CurrentCulture) ?? string.Empty;
        }

        /// <summary>
        /// With allowEmptyGuid false, Guid.Empty counts as no value and gives null, like a missing
        /// or unparsable one.
        /// </summary>
        public static Guid? GetSafeGuidValue(this IDictionary<string, object> dictionary, string key, bool allowEmptyGuid = true)
        {
            var guid = dictionary.GetSafeObjectValue<Guid?>(key);
            if (!allowEmptyGuid && guid == Guid.Empty)
                return null;

            return guid;
        }

        public static int GetSafeIntValue(this IDictionary<string, object> dictionary, string key)
        {
            return dictionary.GetSafeObjectValue<int>(key);
        }

        public static bool? GetSafeBooleanValue(this IDictionary<string, object> dictionary, string key, bool throwOnInvalidValue = false)
        {
            return dictionary.GetSafeObjectValue<bool?>(key, throwOnInvalidValue);
        }

        public static DateTime? GetSafeDateTimeValue(this IDictionary<string, object> dictionary, string key, bool throwOnInvalidValue = false)
        {
            return dictionary.GetSafeObjectValue<DateTime?>(key, throwOnInvalidValue);
        }

        /// <summary>Sets the value under key, adding the key when it is not there yet.</summary>
        public static void Upsert(this IDictionary<string, object> dictionary, string key, object value)
        {
            dictionary[key] = value;
        }

        private static T InvalidValue<T>(string key, object value, bool throwOnInvalidValue)
        {
            if (throwOnInvalidValue)
                throw new InvalidCastException($"Value '{value}' of key '{key}' cannot be converted to {typeof(T)}.");

            return default;
        }

        private static bool TryConvert(object value, Type targetType, out object result)
        {
            var type = Nullable.GetUnderlyingType(targetType) ?? targetType;
            result = null;

            if (type.IsInstanceOfType(value))
            {
                result = value;
                return true;
            }

            var text = value as string;

            if (type == typeof(string))
            {
                result = Convert.ToString(value, CultureInfo.CurrentCulture);
                return true;
            }

            if (type == typeof(Guid))
            {
                if (value is byte[] bytes && bytes.Length == 16)
                {
                    result = new Guid(bytes);
                    return true;
                }

                if (Guid.TryParse(text ?? Convert.ToString(value, CultureInfo.InvariantCulture), out var guid))
                {
                    result = guid;
                    return true;
                }

                return false;
            }

            if (type == typeof(bool) && text != null)
            {
                text = text.Trim();
                if (bool.TryParse(text, out var flag))
                {
                    result = flag;
                    return true;
                }

                if (decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var number))
                {
                    result = number != 0;
                    return true;
                }

                return false;
            }

            if (type == typeof(DateTime))
            {
                if (value is DateTimeOffset dateTimeOffset)
                {
                    result = dateTimeOffset.DateTime;
                    return true;
                }

                if (text != null)
                {
                    if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var date)
                        || DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
                    {
                        result = date;
                        return true;
                    }

                    return false;
                }
            }

            if (type.IsEnum)
            {
                if (text != null)
                {
                    if (Enum.TryParse(type, text, true, out var parsed))
                    {
                        result = parsed;
                        return true;
                    }

                    return false;
                }

                try
                {
                    result = Enum.ToObject(type, value);
                    return true;
                }
                catch (ArgumentException)
                {
                    return false;
                }
            }

            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
            {
                try
                {
                    result = Convert.ChangeType(text?.Trim() ?? value, type, CultureInfo.InvariantCulture);
                    return true;
                }
                catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
                {
                    return false;
                }
            }

            return false;
        }
    }
}
