namespace TELTATRO.CRUD.Core
{
    /// <summary>The column that records when a row was last updated.</summary>
    public interface IUpdateTransaction
    {
        DateTime DateUpdated { get; }
    }
}
