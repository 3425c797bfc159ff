/*
 * Empty base class shared by edit-form items such as single field models and address block models.
 */
namespace TELTATRO.CRUD.UI.Components.Model
{
    public class EditDataModel
    {
    }
}
