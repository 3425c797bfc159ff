/*
 * Describes a column whose values are chosen from another named data list. It is always
 * string-typed and never generated. GetAll loads that list from the data store and projects each
 * row into a small dictionary with the keys _id, FriendlyID and FriendlyName. The factory builds
 * this type for names whose bracket text starts with DL( or DL_CSV(.
 */
using TELTATRO.CRUD.Core.DataStore;
using TELTATRO.Data.Core.Dictionaries;
using TELTATRO.CRUD.Core.Extensions;

namespace TELTATRO.CRUD.Core.Columns
{
    public class DefinedListColumnDefinition : ColumnDefinition, INeedDataListConfiguration
    {
        public string DefinedListType { get; }

        internal DefinedListColumnDefinition(string name,
                       string simplifiedName,
                       string definedListType,
                       bool isRequired,
                       int columnNumber = -1,
                       int requiredAccessLevelForRead = 0,
                       int requiredAccessLevelForModify = 0) 
            : base(name, simplifiedName, typeof(string), isRequired, columnNumber, false, 
                   requiredAccessLevelForRead, requiredAccessLevelForModify)
        {
            // Holds the list name as extracted by ColumnDefinitionExtensions, not the raw bracket
            // text.
            DefinedListType = definedListType;
        }

        public async Task<IEnumerable<IDictionary<string, object>>> GetAll<TIdentifier>(IDataStore dataStore)
        {
            if (dataStore == null)
            {
                throw new ArgumentNullException(nameof(dataStore));
            }

            var referencedDataList = await dataStore.GetDataList<TIdentifier>(DefinedListType, true);
            var items = await referencedDataList.GetAll();
            
            // A null result is passed on as null, not turned into an empty list.
            if (items == null)
            {
                return null; 
            }
            
            // The referenced list's actual column names are looked up by simplified name. A
            // FriendlyName column is looked up with the extra true flag, and a missing one is
            // handled through ?. and yields null.
            string referencedIDColumnName = referencedDataList.GetColumnDefinitionForSimplifiedName<TIdentifier>("_id").Name;
            string referencedFriendlyIDColumnName = referencedDataList.GetColumnDefinitionForSimplifiedName<TIdentifier>("FriendlyID").Name;
            string referencedFriendlyNameColumnName = referencedDataList.GetColumnDefinitionForSimplifiedName<TIdentifier>("FriendlyName", true)?.Name;

            var definedListItems = new List<IDictionary<string, object>>();
            foreach (var item in items)
            {
                var friendlyName = referencedFriendlyNameColumnName == null ? null : 
                    item.GetSafeStringValue(referencedFriendlyNameColumnName);
                
                // Falls back to the FriendlyID value. A row whose FriendlyName is "  " and whose
                // FriendlyID is "C-7" shows "C-7".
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
                
                definedListItems.Add(quickViewItem);
            }
            
            return definedListItems;
        }
    }
}
