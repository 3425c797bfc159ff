/*
 * Builds a friendly ID by joining the formatted values of several row columns with a delimiter,
 * which is a space by default. Blank or null values are skipped, and an optional date format
 * applies to date values. Every key must be present in the row, and at least one value must be
 * non-blank.
 */
using System.Linq;

namespace TELTATRO.CRUD.Core.Compliance
{
    public class MultipleColumnFriendlyIDCalculator : IFriendlyIDCalculator
    {
        private readonly string[] _sourceColumnKeys;
        private readonly char _delimiter;
        private readonly string? _dateFormat;
        
        public IEnumerable<string> SourceColumnKeys => _sourceColumnKeys;
        
        public MultipleColumnFriendlyIDCalculator(params string[] sourceColumnKeys) 
            : this(' ', sourceColumnKeys) { }
        
        /// <summary>
        /// A date format can only be set through WithDateFormat, because the constructor that takes
        /// one is private.
        /// </summary>
        public MultipleColumnFriendlyIDCalculator(char delimiter, params string[] sourceColumnKeys) 
            : this(delimiter, null, sourceColumnKeys) { }
        
        private MultipleColumnFriendlyIDCalculator(
            char delimiter, 
            string? dateFormat, 
            string[] sourceColumnKeys)
        {
            // Checks at construction time that there is at least one key and that no key is blank,
            // so bad configuration fails early.
            if (sourceColumnKeys == null || sourceColumnKeys.Length == 0)
                throw new ArgumentException("At least one source column key must be provided", nameof(sourceColumnKeys));
                
            if (sourceColumnKeys.Any(string.IsNullOrWhiteSpace))
                throw new ArgumentException("Source column keys cannot be null or whitespace", nameof(sourceColumnKeys));
                
            _sourceColumnKeys = sourceColumnKeys;
            _delimiter = delimiter;
            _dateFormat = dateFormat;
        }

        /// <summary>
        /// Returns a new calculator with the same delimiter and keys. The current instance is left
        /// unchanged.
        /// </summary>
        public MultipleColumnFriendlyIDCalculator WithDateFormat(string? dateFormat)
        {
            return new MultipleColumnFriendlyIDCalculator(_delimiter, dateFormat, _sourceColumnKeys);
        }
        
        public string CalculateFriendlyID(IDictionary<string, object> rowData)
        {
            foreach (var key in _sourceColumnKeys)
            {
                // All keys are checked before any value is formatted, so a missing column throws
                // even when other columns hold data.
                if (!rowData.ContainsKey(key))
                    throw new ArgumentException($"Source Column '{key}' not found in the row data");
            }
            
            // Example: with keys "First" and "Last" and a space delimiter, First="Ann" and
            // Last=null gives "Ann", and adding Last="Lee" gives "Ann Lee".
            var formattedValues = _sourceColumnKeys
                .Select(key => FriendlyIDFormatter.GetSafeFormattedValue(rowData[key], _dateFormat))
                .Where(value => !string.IsNullOrWhiteSpace(value))
                .ToList();
            
            if (formattedValues.Count == 0)
                throw new Exception("FriendlyID calculation resulted in empty data. All specified columns contained empty or null values.");
            
            return string.Join(_delimiter.ToString(), formattedValues);
        }
    }
}
