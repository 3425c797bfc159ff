/*
 * Marker string used to name an address block.
 */
namespace TELTATRO.CRUD.UI.Components.Model.Blocks
{
    public class BlockDefinitionConstants
    {
        public const string AddressBlockDefinitionString = "[[AddressBlock]]";
    }
}
