/*
 * Converts strings to relative or absolute Uri objects, throwing UriFormatException when parsing
 * fails, and adds or removes a single trailing slash on URI strings.
 */
using System;

namespace System
{
    public static class UriExtensions
    {
        public static Uri ToRelativeUri(this string uriString)
        {
            if (Uri.TryCreate(uriString, UriKind.Relative, out Uri result))
            {
                return result;
            }
            else throw new UriFormatException("uriString is not valid");
        }

        public static Uri ToAbsoluteUri(this string uriString)
        {
            if (Uri.TryCreate(uriString, UriKind.Absolute, out Uri result))
            {
                return result;
            }
            else throw new UriFormatException("uriString is not valid");
        }


        /// <summary>
        /// Appends a slash unless the last character already is one; an empty string becomes '/'.
        /// </summary>
        public static string EnsureLastSlash(this string uriString)
        {
            var idxSlash = uriString.LastIndexOf('/');
            return (idxSlash > -1 && idxSlash == uriString.Length - 1) ? uriString : uriString + "/";
        }

        /// <summary>
        /// Removes one trailing slash only, so 'a//' becomes 'a/'; strings without a trailing
        /// slash, including empty ones, come back unchanged.
        /// </summary>
        public static string EnsureNoLastSlash(this string uriString)
        {
            var idxSlash = uriString.LastIndexOf('/');
            return (idxSlash > -1 && idxSlash == uriString.Length - 1) ? uriString.Substring(0, idxSlash) : uriString;
        }
    }
}
