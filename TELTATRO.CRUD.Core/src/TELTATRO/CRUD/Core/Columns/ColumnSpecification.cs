/*
 * Mutable carrier of raw column settings: ColumnDefinitionFactory reads it and
 * ColumnSpecificationFactory fills it.
 */
namespace TELTATRO.CRUD.Core.Columns
{
    public class ColumnSpecification
    {
        public string Name { get; set; }
        public Type Type { get; set; }
        public bool IsGenerated { get; set; }
        public bool IsRequired { get; set; }
        public int ColumnNumber { get; set; }
        public long MaxLengthAtDataSource { get; set; }
    }
}
