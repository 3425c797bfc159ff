/*
 * Classifies runtime types for form and column handling. Most checks compare a short display name
 * built by GetDisplayName. That name drops namespaces, writes Nullable<T> as 'T?', writes generics
 * as 'Name<Args>' and adds a comma for each extra array rank, so a nullable and its plain type
 * pass the same check. ToHTMLInputType matches the full type name instead, and GetDefault gives a
 * type's default value.
 */
using System;
using System.Linq;
using System.Reflection;

namespace System
{
    public static class TypeExtensions
    {
        /// <summary>
        /// Matches exact full names only, so Nullable&lt;int&gt; or DateTime? fall through to
        /// 'text'.
        /// </summary>
        public static string ToHTMLInputType(this Type type) =>
            type.FullName switch
            {
                "System.Int32" or "System.Int64" => "number",
                "System.DateTime" => "date",
                "System.Uri" => "url",
                _ => "text",
            };

        public static bool IsDateTime(this Type type)
        {
            var displayName = type.GetDisplayName();
            return displayName == "DateTime" || displayName == "DateTime?";
        }

        /// <summary>
        /// The namespace is ignored, so any type whose short name is LocalDate, or a nullable of
        /// it, matches.
        /// </summary>
        public static bool IsLocalDate(this Type type)
        {
            var displayName = type.GetDisplayName();
            return displayName == "LocalDate" || displayName == "LocalDate?";
        }
        
        public static bool IsBoolean(this Type type)
        {
            var displayName = type.GetDisplayName();
            return displayName == "Boolean" || displayName == "Boolean?";
        }

        public static bool IsDecimal(this Type type)
        {
            var displayName = type.GetDisplayName();
            return displayName == "Decimal" || displayName == "Decimal?";
        }

        /// <summary>
        /// Covers Int16, Int32, Int64, Single, Double and Decimal and their nullables only; byte
        /// and unsigned types give false, and decimals also pass IsDecimal.
        /// </summary>
        public static bool IsNumber(this Type type)
        {
            var displayName = type.GetDisplayName();
            return
                displayName == "Int16" ||
                displayName == "Int16?" ||
                displayName == "Int32" ||
                displayName == "Int32?" ||
                displayName == "Int64" ||
                displayName == "Int64?" ||
                displayName == "Single" ||
                displayName == "Single?" ||
                displayName == "Double" ||
                displayName == "Double?" ||
                displayName == "Decimal" ||
                displayName == "Decimal?";
        }

        /// <summary>
        /// No 'String?' case is needed because string is a reference type and is never wrapped in
        /// Nullable.
        /// </summary>
        public static bool IsString(this Type type) => type.GetDisplayName() == "String";
        public static bool IsGuid(this Type type) 
        {
            var displayName = type.GetDisplayName();
            return displayName == "Guid" || displayName == "Guid?";
        }

        /// <summary>
        /// Activator builds the zeroed value for a value type; for a Nullable&lt;T&gt; the result
        /// is null.
        /// </summary>
        public static object? GetDefault(this Type type)
        {
            if (type.IsValueType)
                return Activator.CreateInstance(type);
            else return null;
        }

        /// <summary>
        /// Examples: int? gives 'Int32?', Dictionary&lt;string,int&gt; gives
        /// 'Dictionary&lt;String,Int32&gt;', and int[,] gives 'Int32[,]' because rank 2 adds one
        /// comma; cutting at the backtick turns 'List`1' into 'List'.
        /// </summary>
        public static string GetDisplayName(this Type t)
        {
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>))
                return string.Format("{0}?", GetDisplayName(t.GetGenericArguments()[0]));
            else if (t.IsGenericType)
                return string.Format(
                    "{0}<{1}>",
                    t.Name.Remove(t.Name.IndexOf('`')),
                    string.Join(",", t.GetGenericArguments().Select(at => GetDisplayName(at))));
            else if (t.IsArray) // eg. int[,]
                return string.Format(
                    "{0}[{1}]",
                    GetDisplayName(t.GetElementType()),
                    new string(',', t.GetArrayRank() - 1));
            else
                return t.Name;
        }
    }
}
