/*
 * Turns a raw column name, which may carry annotations, into a concrete column definition subtype.
 * An optional "<read,modify>" suffix is removed first to set the access levels. The reserved names
 * _id, DateCreated, DateUpdated, CreatedBy, UpdatedBy and FriendlyID are then matched against the
 * stripped name. Only after that is a "[...]" part read, and it selects a defined-list or
 * foreign-key column. Columns that match none of these become plain or text-area definitions,
 * depending on type and source length. Each resulting definition keeps the unmodified raw name as
 * Name, so the annotations survive a round trip through ColumnSpecification.
 */
using TELTATRO.CRUD.Core.Compliance;
using TELTATRO.CRUD.Core.Extensions;

namespace TELTATRO.CRUD.Core.Columns
{
    public static class ColumnDefinitionFactory
    {
        /// <summary>
        /// Both the name and the simplified name are the raw name, and the column is always
        /// required. The access levels keep their defaults of 0.
        /// </summary>
        public static IColumnDefinition GetHiddenColumnDefinition(string name, Type type)
        { 
            return new GeneratedColumnDefinition(name, name, type, true);
        }
        
        public static IColumnDefinition GetColumnDefinition(ColumnSpecification columnSpecification)
        { 
            return GetColumnDefinition(
                columnSpecification.Name,
                columnSpecification.Type,
                columnSpecification.IsRequired,
                columnSpecification.MaxLengthAtDataSource,
                columnSpecification.ColumnNumber,
                columnSpecification.IsGenerated);
        }

        public static IColumnDefinition GetColumnDefinition(
            string name, 
            Type type, 
            bool isRequired,
            long? maxLengthAtDataSource,
            int columnNumber = -1,
            bool isGenerated = false)
        {
            var simple = name;
            int accessLevelForRead = 0;
            int accessLevelForModify = 0;
            // Example: "Salary<3,5>" gives read 3, modify 5 and simple name "Salary". The open
            // index must be greater than 0, so a name that starts with '<' is left unparsed.
            var accessOpenAngleIdx = simple.LastIndexOf('<');
            var accessCloseAngleIdx = simple.LastIndexOf('>');
            if ((0 < accessOpenAngleIdx) && (accessOpenAngleIdx < accessCloseAngleIdx))
            {
                var accessLevels = simple.Substring(accessOpenAngleIdx+1, accessCloseAngleIdx-accessOpenAngleIdx-1).Split(',');
                // Text after the '>' is kept, so "A<1,2>B" becomes "AB".
                simple = simple.Substring(0, accessOpenAngleIdx) + simple.Substring(accessCloseAngleIdx+1, simple.Length - accessCloseAngleIdx - 1);
                // A missing or non-numeric level falls back to 9. "Salary<3>" gives read 3 and
                // modify 9, and "Salary<>" gives 9 for both.
                accessLevelForRead = (accessLevels.Length > 0 && int.TryParse(accessLevels[0], out int readLevel)) ? readLevel : 9;
                accessLevelForModify = (accessLevels.Length > 1 && int.TryParse(accessLevels[1], out int modifyLevel)) ? modifyLevel : 9;
            }

            // These names are matched after the access suffix is removed. The source max length is
            // not passed on, so it stays 0.
            if (simple == "_id" || simple == "DateCreated" || simple == "DateUpdated" || isGenerated)
            {
                accessLevelForModify = 10; //  Make generated columns readonly
                if (simple == "_id") //  The _id column should have accessLevelForRead 0 for data-lookups in declarative joins
                {
                    accessLevelForRead = 0;
                }
                return new GeneratedColumnDefinition(name, simple, type, isRequired, columnNumber, 
                                                     accessLevelForRead, accessLevelForModify);
            }

            // The modify level is forced to 0 whatever the annotation said, while the read level
            // keeps its parsed value.
            if (simple == "CreatedBy" || simple == "UpdatedBy")
            {
                accessLevelForModify = 0;
                return new ColumnDefinition(name, simple, type, isRequired, columnNumber, 
                                            accessLevelForRead, accessLevelForModify, 
                                            maxLengthAtDataSource ?? 0);
            }

            // The type is forced to string whatever was supplied. The modify level keeps its
            // parsed value.
            if (simple == "FriendlyID")
            {
                type = typeof(string);
                accessLevelForRead = 0; //  Anyone can read
                return new ColumnDefinition(name, simple, type, isRequired, columnNumber, 
                                            accessLevelForRead, accessLevelForModify, 
                                            maxLengthAtDataSource ?? 0);
            }
            
            // A bracket at index 0, a missing bracket, or a ']' before the last '[' all mean there
            // is no reference part.
            var openSquare = simple.LastIndexOf('[');
            var closeSquare = simple.LastIndexOf(']');
            
            if (openSquare <= 0 || openSquare >= closeSquare)
            {
                // Example: a string column of length 8000 or -1 becomes a text area, while one of
                // exactly 4096 does not. A null length makes both comparisons false, so a plain
                // definition is built.
                return type == typeof(string) && (maxLengthAtDataSource > ColumnDefinitionConstants.TextAreaColumnMinimumLength || maxLengthAtDataSource == ColumnDefinitionConstants.SQLInfiniteLength) 
                    ? new TextAreaColumnDefinition(name, simple, type, isRequired, columnNumber, 
                                                   accessLevelForRead, accessLevelForModify, 
                                                   maxLengthAtDataSource) 
                    : new ColumnDefinition(name, simple, type, isRequired, columnNumber, 
                                           accessLevelForRead, accessLevelForModify, 
                                           maxLengthAtDataSource ?? 0);
            }

            // For "Customer[Customers]" the reference is "Customers" and the simple name is
            // "Customer". The bracket text is trimmed, so "Customer[ ]" gives an empty reference.
            var referenceColumnNameOrType = simple.Substring(openSquare + 1, closeSquare - (openSquare + 1))?.Trim();
            simple = simple.Substring(0, openSquare) + simple.Substring(closeSquare + 1, simple.Length - closeSquare - 1);
            
            if (simple.Length < 1)
            {
                throw new Exception($"Invalid column specification: no column name in '{name}'");
            }

            // Rejects a blank reference such as "Customer[ ]" instead of building a definition
            // that points at no list.
            if (referenceColumnNameOrType.Length < 1)
            {
                throw new Exception($"Invalid column specification: no referenced data list in '{name}'");
            }
            
            // The prefix is compared case-insensitively. The list type is read from the bracket
            // text, so parentheses elsewhere in the name do not count.
            if (referenceColumnNameOrType.StartsWith("DL(", StringComparison.InvariantCultureIgnoreCase) || referenceColumnNameOrType.StartsWith("DL_CSV(", StringComparison.InvariantCultureIgnoreCase))
            {
                // Defined-list columns drop the supplied type and source max length; the subclass
                // always uses string.
                var definedListTypeName = ColumnDefinitionExtensions.GetDefinedListTypeFromColumnName(referenceColumnNameOrType);
                
                return new DefinedListColumnDefinition(name, simple, definedListTypeName, isRequired, columnNumber, 
                                                       accessLevelForRead, accessLevelForModify);
            }

            // Any other bracket text is treated as the name of the referenced data list. The
            // supplied type is kept and the source max length is dropped.
            return new ForeignKeyColumnDefinition(name, simple, type, referenceColumnNameOrType, isRequired, columnNumber, 
                                                  accessLevelForRead, accessLevelForModify);
        }
    }
}
