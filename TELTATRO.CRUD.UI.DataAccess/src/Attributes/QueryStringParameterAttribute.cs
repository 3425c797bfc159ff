/*
 * Marks a property for inclusion in a request query string, optionally under a different key. It
 * applies to single properties only and is inherited by overriding properties.
 */
using System;

namespace TELTATRO.CRUD.UI.DataAccess.Attributes
{
    /// <summary>
    /// Indicate that this property should be treated as a member of request query string
    /// Inherited to facilitate model people the QueryStringParameterAttribute on their classes
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class QueryStringParameterAttribute : Attribute
    {
        /// <summary>
        /// This constructor leaves Name null, which selects the property's own name.
        /// </summary>
        public QueryStringParameterAttribute() { }

        /// <summary>
        /// A name given here becomes the query-string key instead of the property name.
        /// </summary>
        public QueryStringParameterAttribute(string name)
        {
            Name = name;
        }

        /// <summary>
        /// override name of property for query string. Otherwise Uses property name
        /// </summary>
        public string Name { get; }
    }
}
