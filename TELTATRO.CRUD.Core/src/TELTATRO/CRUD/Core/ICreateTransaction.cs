namespace TELTATRO.CRUD.Core
{
    /// <summary>The columns that record who created a row and when.</summary>
    public interface ICreateTransaction
    {
        string CreatedBy { get; }
        DateTime DateCreated { get; }
    }
}
