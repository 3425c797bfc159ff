/*
 * Plain data holder for one selectable option: its identifiers, display text and selected flag.
 */
namespace TELTATRO.CRUD.UI.Components.InputComponents.Model
{
  public class SelectListItem
  {
    public string ID { get; set; }

    public string FriendlyID { get; set; }

    public string Text { get; set; }

    public bool Selected { get; set; }
  }
}
