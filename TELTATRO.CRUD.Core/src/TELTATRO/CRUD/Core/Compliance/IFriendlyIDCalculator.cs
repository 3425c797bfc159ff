namespace TELTATRO.CRUD.Core.Compliance
{
    /// <summary>
    /// Builds a readable identifier from the columns in SourceColumnKeys of a row.
    /// </summary>
    public interface IFriendlyIDCalculator
    {
        IEnumerable<string> SourceColumnKeys { get; }
        string CalculateFriendlyID(IDictionary<string, object> rowData);
    }
}
