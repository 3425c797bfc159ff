/*
 * Describes a column that holds a key into another data list named in the column's brackets. The
 * constructor rejects a blank list name. GetAll loads the referenced list through the data store
 * and projects each row into a dictionary with _id, FriendlyID and FriendlyName. When the list has
 * no usable friendly name, FriendlyName falls back to the FriendlyID value. The non-generic GetAll
 * forwards to the generic one with a string identifier.
 */
using TELTATRO.CRUD.Core.DataStore;
using TELTATRO.Data.Core.Dictionaries;
using TELTATRO.CRUD.Core.Extensions;

namespace TELTATRO.CRUD.Core.Columns
{
    public class ForeignKeyColumnDefinition : ColumnDefinition, INeedDataListConfiguration, IForeignKeyColumnDefinition
    {
        public string ReferencedDataListName { get; }

        internal ForeignKeyColumnDefinition(string name, 
                      string simplifiedName,
                      Type type, 
                      string referencedDataListName, 
                      bool isRequired,
                      int columnNumber = -1, 
                      int requiredAccessLevelForRead = 0,
                      int requiredAccessLevelForModify = 0) 
            : base(name, simplifiedName, type, isRequired, columnNumber,false, 
                   requiredAccessLevelForRead, requiredAccessLevelForModify)
        {
            // Throws ArgumentNullException for empty or whitespace names as well as for null.
            if (string.IsNullOrWhiteSpace(referencedDataListName)) throw new ArgumentNullException(nameof(referencedDataListName));
            ReferencedDataListName = referencedDataListName;
        }

        [Obsolete("Use GetAll<TIdentifier>")]
        public Task<IEnumerable<IDictionary<string, object>>> GetAll(IDataStore dataStore)
        {
            // Fixes the identifier type to string, so lists keyed by other types need the generic
            // overload.
            return GetAll<string>(dataStore);
        }

        public async Task<IEnumerable<IDictionary<string, object>>> GetAll<TIdentifier>(IDataStore dataStore)
        {
            if (dataStore == null)
            {
                throw new ArgumentNullException(nameof(dataStore));
            }

            var referencedDataList = await dataStore.GetDataList<TIdentifier>(ReferencedDataListName, true);
            var items = await referencedDataList.GetAll();
            
            // A null item set is returned as null, not as an empty list.
            if (items == null)
            {
                return null;
            }
            
            // The _id and FriendlyID columns are looked up directly and dereferenced. A missing
            // FriendlyName column is tolerated through ?. and leaves the name null.
            string referencedIDColumnName = referencedDataList.GetColumnDefinitionForSimplifiedName<TIdentifier>("_id").Name;
            string referencedFriendlyIDColumnName = referencedDataList.GetColumnDefinitionForSimplifiedName<TIdentifier>("FriendlyID").Name;
            string referencedFriendlyNameColumnName = referencedDataList.GetColumnDefinitionForSimplifiedName<TIdentifier>("FriendlyName", true)?.Name;

            var quickViewItems = new List<IDictionary<string, object>>();
            foreach (var item in items)
            {
                var friendlyName = referencedFriendlyNameColumnName == null ? null : 
                    item.GetSafeStringValue(referencedFriendlyNameColumnName);
                
                // A blank or missing friendly name is replaced by the FriendlyID value, so
                // FriendlyName is only empty when FriendlyID is empty too.
                if (string.IsNullOrWhiteSpace(friendlyName))
                {
                    friendlyName = item.GetSafeStringValue(referencedFriendlyIDColumnName);
                }
                
                var quickViewItem = new Dictionary<string, object>
                {
                    { "_id", item.GetSafeObjectValue(referencedIDColumnName) },
                    { "FriendlyID", item.GetSafeStringValue(referencedFriendlyIDColumnName) },
                    { "FriendlyName", friendlyName }
                };

                quickViewItems.Add(quickViewItem);
             }
            return quickViewItems;
        }
    }
}
