/*
 * Defines a column that points at rows of another data list, named by ReferencedDataListName.
 * GetAll loads that list from a catalog with its cache bypassed. It reduces each row to a small
 * entry with '_id', 'FriendlyID' and 'FriendlyName' keys, taking the name from FriendlyID when no
 * usable FriendlyName exists.
 */
using TELTATRO.CRUD.Core.DataListCatalog;
using TELTATRO.Data.Core.Dictionaries;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TELTATRO.CRUD.Core
{
    public class ForeignKeyColumnDefinition : ColumnDefinition, INeedDataListConfiguration, IForeignKeyColumnDefinition
    {
        public string ReferencedDataListName { get; }

        internal ForeignKeyColumnDefinition(string name, string simplifiedName, Type type, string referencedDataListName, bool isRequired, int columnNumber = -1, int requiredAccessLevelForRead = 0, int requiredAccessLevelForModify = 0)
            : base(name, simplifiedName, type, isRequired, columnNumber, false, requiredAccessLevelForRead, requiredAccessLevelForModify)
        {
            // Null, empty or blank names are rejected because GetAll needs the name to find the
            // referenced list.
            if (string.IsNullOrWhiteSpace(referencedDataListName))
                throw new ArgumentNullException(nameof(referencedDataListName));

            ReferencedDataListName = referencedDataListName;
        }

        /// <summary>
        /// Forwards to the generic version with string as TIdentifier.
        /// </summary>
        [Obsolete("Use GetAll<TIdentifier>")]
        public async Task<IEnumerable<IDictionary<string, object>>?> GetAll(IDataListCatalog dataListCatalog)
        {
            return await GetAll<string>(dataListCatalog);
        }

        public async Task<IEnumerable<IDictionary<string, object>>?> GetAll<TIdentifier>(IDataListCatalog dataListCatalog)
        {
            if (dataListCatalog == null)
            {
                throw new ArgumentNullException(nameof(dataListCatalog));
            }


            var referencedDataList = await dataListCatalog.GetDataList<TIdentifier>(ReferencedDataListName, ignoreCache: true);

            var items = await referencedDataList.GetAll();
            if (items == null)
            {
                return null;
            }

            // The '_id' and 'FriendlyID' lookups are used without a null check, and only the
            // FriendlyName lookup is followed by ?. so a list without that column gives a null
            // name and every entry falls back to FriendlyID.
            var referencedIDColumnName = referencedDataList.GetColumnDefinitionForSimplifiedName("_id", false).Name;
            var referencedFriendlyIDColumnName = referencedDataList.GetColumnDefinitionForSimplifiedName("FriendlyID", false).Name;
            var referencedFriendlyNameColumnName = referencedDataList.GetColumnDefinitionForSimplifiedName("FriendlyName", true)?.Name;

            var quickViewItems = new List<IDictionary<string, object>>();

            foreach (var item in items)
            {
                var friendlyName = referencedFriendlyNameColumnName == null ? null : item.GetSafeStringValue(referencedFriendlyNameColumnName);
                // Also falls back when the stored name is empty or whitespace, so an entry's
                // FriendlyName is blank only when its FriendlyID is too.
                if (string.IsNullOrWhiteSpace(friendlyName))
                {
                    friendlyName = item.GetSafeStringValue(referencedFriendlyIDColumnName);
                }

                // Keys are the fixed standard names, not the referenced list's own column names,
                // so each entry has the same shape whatever the source columns are called.
                var quickViewItem = new Dictionary<string, object>()
                {
                    ["_id"] = item.GetSafeObjectValue(referencedIDColumnName),
                    ["FriendlyID"] = item.GetSafeStringValue(referencedFriendlyIDColumnName),
                    ["FriendlyName"] = friendlyName,
                };

                quickViewItems.Add(quickViewItem);
            }

            return quickViewItems;
        }

    }
}
