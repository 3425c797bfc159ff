using TELTATRO.Data.Core.QueryParameters;

namespace TELTATRO.CRUD.Core.DictionaryFunctions
{
    public static class DictionaryAggregateFunctions
    {
        /// <summary>
        /// Takes in an IEnumerable of dictionaries. Also takes a list of strings pointing to the fields/columns you want to group on.
        /// Every other numeric field will be summed (or averaged) together for every unique permutation of the group by fields.
        /// </summary>
        public static IEnumerable<IDictionary<string, object>> ComputeAggregate(this IEnumerable<IDictionary<string, object>> source, string[] groupByFields, AggregateOperation aggregateOperation, bool round = false)
        {
            var sourceList = source.ToList();
            // Returns early so an empty input yields an empty result without building metadata.
            if (sourceList.Count == 0) return sourceList;

            // Rows are grouped by the tuple of their group-by values; a row missing one of these
            // keys throws KeyNotFoundException.
            var buckets = sourceList.GroupBy(item =>
                new NTuple<Object>(groupByFields.Select(column => item[column])));

            var aggregatedTotals = new List<Dictionary<string, object>>();

            foreach (var bucket in buckets)
            {
                // Each bucket gets its own seed row, so running totals never leak between groups.
                var metadata = new DictionaryMetadata(bucket.ToArray());

                //get summable key names; aka keys that can be added together from all rows
                var summableKeys = metadata.TypeRow.Where(x => !groupByFields.Contains(x.Key) && (x.Value == typeof(int) || x.Value == typeof(decimal) || x.Value == typeof(Int64) || x.Value == typeof(double) || x.Value == typeof(float))).Select(y => y.Key).ToArray();

                //running total
                var aggregated = bucket.Aggregate(metadata.SeedRow, (aggregated, nextItem) =>
                {
                    foreach (var key in nextItem)
                    {
                        // Each sum is done in decimal and converted back to the column type, so an
                        // int total past int.MaxValue throws OverflowException.
                        if (summableKeys.Contains(key.Key)) //sums those fields
                        {
                            var aggregatedValue = aggregated.TryGetValue(key.Key, out var current) ? Convert.ToDecimal(current) : 0m;
                            var nextValue = Convert.ToDecimal(key.Value);
                            var res = aggregatedValue + nextValue;
                            aggregated[key.Key] = Convert.ChangeType(res, metadata.TypeRow[key.Key]);
                        }
                        else if (groupByFields.Contains(key.Key)) //group by fields keep their value.
                        {
                            aggregated[key.Key] = key.Value;
                        }
                        //special multi-value
                        else if (key.Value?.GetType() == typeof(string) && !string.IsNullOrEmpty(Convert.ToString(key.Value))) //non-empty strings are joined with commas.
                        {
                            // A comma goes in only after the first value, e.g. "a" then "b" gives
                            // "a,b".
                            aggregated.TryGetValue(key.Key, out var existing);
                            aggregated[key.Key] = existing;
                            if (Convert.ToString(existing).Length > 0)
                                aggregated[key.Key] += ",";

                            aggregated[key.Key] += Convert.ToString(key.Value);
                        }
                        else //for all other field types, just keeps them the same.
                        {
                            // Other values overwrite the running value, so the last row in the
                            // bucket wins.
                            aggregated[key.Key] = key.Value;
                        }
                    }

                    return aggregated;
                });
                
                if (aggregateOperation == AggregateOperation.Average)
                {
                    // Do the averaging now.
                    foreach (var sumKey in summableKeys)
                    {
                        // Divides by the full bucket size, including rows where the value was
                        // absent, e.g. sums 10 over 4 rows give 2.5.
                        var avg = Convert.ToDecimal(aggregated[sumKey]) / bucket.Count();
                        // The result is decimal even for int columns; with round set it uses
                        // Math.Round's default banker's rounding, so 2.5 becomes 2.
                        aggregated[sumKey] = round ? Math.Round(avg) : avg;
                    }
                }

                aggregatedTotals.Add(aggregated);
            }

            return aggregatedTotals;
        }
    }
}
