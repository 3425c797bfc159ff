/*
 * Defines a column whose values are generated: it is a ColumnDefinition with IsGenerated fixed to
 * true, taking otherwise the same arguments.
 */
using System;

namespace TELTATRO.CRUD.Core
{
    public class GeneratedColumnDefinition : ColumnDefinition
    {
        internal GeneratedColumnDefinition(string name, string simplifiedName, Type type, bool isRequired, int columnNumber = -1, int requiredAccessLevelForRead = 0, int requiredAccessLevelForModify = 0)
    : base(name, simplifiedName, type, isRequired, columnNumber, true, requiredAccessLevelForRead, requiredAccessLevelForModify)
        {
        }
    }
}
