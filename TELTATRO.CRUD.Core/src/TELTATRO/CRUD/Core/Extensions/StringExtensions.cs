/*
 * Small string helpers for sanitising identifiers, validating dates and Base64, and searching for
 * several substrings at once.
 */
using System;
using System.Text.RegularExpressions;
using TELTATRO.Common.OtherExtensions;

namespace TELTATRO.CRUD.Core.Extensions
{
    public static class StringExtensions
    {
        public static string ToSafeJavascript(this string input)
        {
            // Any character that is not a word character becomes an underscore before lowercasing,
            // so "First Name-2" becomes "first_name_2".
            return Regex.Replace(input, "[^\\w\\d]", "_").ToLower();
        }

        public static bool IsValidDateTime(this string input)
        {
            if (string.IsNullOrWhiteSpace(input)) return false;

            DateTime output;
            // Parsing uses the current culture, so whether a day-first string is accepted depends
            // on it.
            return DateTime.TryParse(input, out output);
        }

        [Obsolete("Use TELTATRO.Common.OtherExtensions.StringFunctions.IsValidEmail instead", true)]
        public static bool IsValidEmail(this string input) => throw new Exception("This one is obsolete");


        public static bool IsBase64String(this string input)
        {
            if (string.IsNullOrEmpty(input)) return false;

            // A buffer as long as the input is always big enough, because decoded Base64 is
            // shorter than its text; bad characters or padding return false instead of throwing.
            var buffer = new Span<byte>(new byte[input.Length]);
            return Convert.TryFromBase64String(input, buffer, out _);
        }

        /// <summary>
        /// Returns false when no values are given.
        /// </summary>
        public static bool ContainsAny(this string inputString, StringComparison stringComparison, params string[] values)
        {
            foreach( var value in values)
            {
                if( inputString.Contains(value, stringComparison) ) return true;
            }
            return false;
        }
    }
}
