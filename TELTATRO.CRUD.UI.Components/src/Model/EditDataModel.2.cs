/*
 * Empty base class that AddressBlockModel derives from.
 */
namespace TELTATRO.CRUD.UI.Components.Model;

public class EditDataModel
{

}
