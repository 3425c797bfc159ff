namespace TELTATRO.CRUD.UI.Components.Model;

/// <summary>Sort direction; its lower-case name is the direction word of a query ("asc", "desc").</summary>
public enum OrderDirection
{
    Asc,
    Desc,
}
