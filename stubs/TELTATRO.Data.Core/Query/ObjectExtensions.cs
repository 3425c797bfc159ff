// Stand-in for TELTATRO.Data.Query of the maker's TELTATRO.Data library, written from its callers
// (the typed writes of the HTTP clients).
namespace TELTATRO.Data.Query
{
    public static class ObjectExtensions
    {
        /// <summary>A model as a record: its readable public properties by name.</summary>
        public static IDictionary<string, object?> ToDictionary<TModel>(this TModel model) =>
            model is IDictionary<string, object?> record
                ? record
                : typeof(TModel).GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                    .ToDictionary(p => p.Name, p => p.GetValue(model));
    }
}
