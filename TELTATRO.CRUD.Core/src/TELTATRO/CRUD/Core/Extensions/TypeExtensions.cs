/*
 * Maps a CLR type to an HTML input type by its full name. 32- and 64-bit integers become "number",
 * DateTime becomes "date", Uri becomes "url", and every other type becomes "text", including
 * nullable forms and decimal.
 */
using System;

namespace TELTATRO.CRUD.Core.Extensions
{
    public static class TypeExtensions
    {
        public static string ToHTMLInputType(this Type type)
        {
            var htmlInputType = type.FullName switch
            {
                "System.Int32" => "number",
                "System.Int64" => "number",
                "System.DateTime" => "date",
                "System.Uri" => "url",
                _ => "text"
            };
            return htmlInputType;
        }
    }
}
