using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace TELTATRO.CRUD.Core.Serialization
{
    /// <summary>
    /// Lets a JSON type name ($type) name only the project's own types, the framework's values and
    /// collections, and NodaTime's values, so that a payload cannot have the reader build any
    /// other .NET type.
    /// </summary>
    public class KnownTypesSerializationBinder : DefaultSerializationBinder
    {
        public override Type BindToType(string? assemblyName, string typeName)
        {
            var type = base.BindToType(assemblyName, typeName);
            if (!IsKnown(type))
                throw new JsonSerializationException($"The type {type.FullName} may not be read from JSON");
            return type;
        }

        private static bool IsKnown(Type type)
        {
            if (type.IsArray)
                return IsKnown(type.GetElementType()!);
            if (type.IsGenericType && !type.IsGenericTypeDefinition)
                return IsKnown(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsKnown);

            return type.Assembly.GetName().Name!.StartsWith("TELTATRO.")
                || type == typeof(string) || type == typeof(object)
                || (type.IsValueType && (type.Namespace == "System" || type.Namespace == "NodaTime"))
                || (type.Namespace == "System.Collections.Generic" && type.Assembly == typeof(object).Assembly);
        }
    }
}
