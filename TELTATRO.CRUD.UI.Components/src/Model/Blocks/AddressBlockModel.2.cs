/*
 * Holds the settings for an address block in an edit form: header text, the data column names
 * behind each address field, and required and read-only flags.
 */
using System.Diagnostics.CodeAnalysis;

namespace TELTATRO.CRUD.UI.Components.Model.Blocks;

public class AddressBlockModel : EditDataModel
{
    public string AddressHeaderText { get; set; } = null!;

    public string Address1ColumnName { get; set; } = null!;
    public string Address2ColumnName { get; set; } = null!;
    public string CityColumnName { get; set; } = null!;
    public string StateColumnName { get; set; } = null!;
    public string PostalCodeColumnName { get; set; } = null!;

    public bool IsRequired { get; set; } = false;
    public bool IsReadOnly { get; set; } = false;
}
