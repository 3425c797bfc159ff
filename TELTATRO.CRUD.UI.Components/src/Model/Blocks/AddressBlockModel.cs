/*
 * Configures an address block on an edit form: a header, the data columns behind each address
 * part, placeholders for state and postal code, and flags that override required and read-only on
 * every child field. It shares the EditDataModel base with single field models, and every column
 * name is optional.
 */
namespace TELTATRO.CRUD.UI.Components.Model.Blocks
{
    public class AddressBlockModel : EditDataModel
    {
        public string? AddressHeaderText { get; set; }

        public string? Address1ColumnName { get; set; }

        public string? Address2ColumnName { get; set; }

        public string? CityColumnName { get; set; }

        public string? StateColumnName { get; set; }

        public string? PostalCodeColumnName { get; set; }

        /// <summary>
        /// Optional placeholder to display within the input box, e.g. "Ohio" vs "OH" or "CA" vs "California"
        /// </summary>
        public string? StatePlaceholder { get; set; }

        /// <summary>
        /// Optional placeholder to display within the input box, e.g. 12345 vs 12345-1234
        /// </summary>
        public string? PostalCodePlaceholder { get; set; }

        /// <summary>
        /// If true overrides all child fields to be required.
        /// </summary>
        public bool IsRequired { get; set; }

        /// <summary>
        /// If true overrides all child fields to be readonly.
        /// </summary>
        public bool IsReadOnly { get; set; }
    }
}
