/*
 * Builds a friendly ID from one row column, formatted through FriendlyIDFormatter with an optional
 * date format. It throws when the column is missing or its formatted value is null or blank.
 */
namespace TELTATRO.CRUD.Core.Compliance
{
    public class SingleColumnFriendlyIDCalculator : IFriendlyIDCalculator
    {
        private readonly string _sourceColumnKey;
        private readonly string? _dateFormat;
        
        /// <summary>
        /// A new one-element array is returned on each read.
        /// </summary>
        public IEnumerable<string> SourceColumnKeys => new[] { _sourceColumnKey };
        
        public SingleColumnFriendlyIDCalculator(string sourceColumnKey) : this(sourceColumnKey, null) {}
        
        public SingleColumnFriendlyIDCalculator(string sourceColumnKey, string? dateFormat)
        {
            _sourceColumnKey = sourceColumnKey;
            _dateFormat = dateFormat;
        }
        
        public string CalculateFriendlyID(IDictionary<string, object> rowData)
        {
            if (!rowData.ContainsKey(_sourceColumnKey))
                throw new ArgumentException($"Source Column '{_sourceColumnKey}' not found in the row data");
                
            var result = FriendlyIDFormatter.GetSafeFormattedValue(rowData[_sourceColumnKey], _dateFormat);
            
            // A null cell value gives a null result, which is reported here with the column key as
            // the parameter name.
            if (result == null)
                throw new ArgumentNullException(_sourceColumnKey, $"Calculated FriendlyID was null.  " +
                                                $"Check the data in column '{_sourceColumnKey}' data?");
            
            // Catches values that format to blank text, for example a string cell holding only
            // spaces.
            if (string.IsNullOrWhiteSpace(result))
                throw new Exception($"FriendlyID based on column '{_sourceColumnKey}' returned empty data");
                
            return result;
        }
    }
}
