/*
 * Provides small string checks used for validation. They test whether a string is an absolute http
 * or https address, a parsable date, a mail address or Base64, and whether it contains any of
 * several substrings. A further helper reduces a string to a lowercase form made only of word
 * characters and underscores.
 */
using System.Net.Mail;
using System.Text.RegularExpressions;

namespace System
{
    public static class StringExtensions
    {
        /// <summary>
        /// Every character that is not a word character becomes an underscore before lowercasing,
        /// e.g. 'Order #' gives 'order__'.
        /// </summary>
        public static string ToSafeJavascript(this string input) =>
          Regex.Replace(input, @"[^\w\d]", "_").ToLower();

        public static bool IsValidUri(this string input) =>
              !String.IsNullOrWhiteSpace(input) && Uri.TryCreate(input, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp);

        public static bool IsValidDateTime(this string input) =>
            !String.IsNullOrWhiteSpace(input) && DateTime.TryParse(input, out DateTime dateTime);

        public static bool IsValidEmail(this string input) => 
            !String.IsNullOrWhiteSpace(input) && MailAddress.TryCreate(input, out MailAddress address);

        /// <summary>
        /// A buffer as long as the input is always big enough, because decoded Base64 is shorter
        /// than its text; null or empty input gives false.
        /// </summary>
        public static bool IsBase64String(this string? input) => string.IsNullOrEmpty(input) ?
            false :
            Convert.TryFromBase64String(input, new Span<byte>(new byte[input.Length]), out _);

        /// <summary>
        /// Stops at the first value found; an empty values array gives false.
        /// </summary>
        public static bool ContainsAny(this string inputString, StringComparison stringComparison, params string[] values)
        {
            foreach (string value in values)
            {
                if (inputString.Contains(value, stringComparison))
                    return true;
            }
            return false;
        }
    }
}
