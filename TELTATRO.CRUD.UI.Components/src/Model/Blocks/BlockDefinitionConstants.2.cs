/*
 * Holds the marker string that stands for an address block.
 */
namespace TELTATRO.CRUD.UI.Components.Model.Blocks;

public class BlockDefinitionConstants
{
    public const string AddressBlockDefinitionString = "[[AddressBlock]]";
}
