using System.ComponentModel;
using System.Globalization;

namespace TELTATRO.CRUD.InfrastructureForTests
{
    /// <summary>
    /// Parses text into a value of type T (Guid, int, string...) with the type's own converter.
    /// </summary>
    public static class GenericValueConverter
    {
        public static bool TryParse<T>(string text, out T value)
        {
            value = default;
            var converter = TypeDescriptor.GetConverter(typeof(T));
            if (text == null || !converter.CanConvertFrom(typeof(string)) || !converter.IsValid(text))
                return false;

            value = (T)converter.ConvertFromString(null, CultureInfo.InvariantCulture, text)!;
            return true;
        }
    }
}
