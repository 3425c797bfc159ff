/*
 * Builds ColumnSpecification objects, either by copying an existing definition or from a few loose
 * values.
 */
namespace TELTATRO.CRUD.Core.Columns
{
    public static class ColumnSpecificationFactory
    {
        public static ColumnSpecification GetColumnSpecification(IColumnDefinition columnDefinition)
        {
            // Access levels and simplified name are not copied. Passing the result back to
            // ColumnDefinitionFactory recomputes them from the raw Name.
            return new ColumnSpecification()
            {
                ColumnNumber = columnDefinition.ColumnNumber,
                Name = columnDefinition.Name,
                Type = columnDefinition.Type,
                IsRequired = columnDefinition.IsRequired,
                IsGenerated = columnDefinition.IsGenerated,
                MaxLengthAtDataSource = columnDefinition.MaxLengthAtDataSource
            };
        }

        /// <summary>
        /// ColumnNumber and MaxLengthAtDataSource stay at 0 here, not the -1 column number that the
        /// definition constructors default to.
        /// </summary>
        public static ColumnSpecification GetColumnSpecification(string name, Type type, bool isRequired, bool isGenerated)
        {
            return new ColumnSpecification()
            {
                Name = name,
                Type = type,
                IsRequired = isRequired,
                IsGenerated = isGenerated
            };
        }
    }
}
