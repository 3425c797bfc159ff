/*
 * Readonly record struct that identifies one list item by data store, list name and Guid, compared
 * by value.
 */
using System;

namespace TELTATRO.CRUD.DataAccess
{
    public readonly record struct DataListItemKey(string DataStoreName, string DataListName, Guid ID);
}
