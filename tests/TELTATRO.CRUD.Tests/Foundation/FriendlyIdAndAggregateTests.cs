/*
 * Checks two helpers that work on rows held as string-to-object dictionaries. Friendly-ID
 * calculators build a readable key from one column, from several columns or from an entity's
 * FriendlyIDFunc. ComputeAggregate groups rows by key columns and folds the values of each group
 * into one row.
 */
using TELTATRO.CRUD.Core.Compliance;
using TELTATRO.CRUD.Core.DictionaryFunctions;
using TELTATRO.Data.Core;
using TELTATRO.Data.Core.QueryParameters;
using Xunit;

namespace TELTATRO.CRUD.Tests.Foundation;

public class FriendlyIdAndAggregateTests
{
    public class Vendor : PersistableEntity
    {
        public string Name { get; set; } = "";
        public int Number { get; set; }
        /// <summary>
        /// The test expects ForEntity&lt;Vendor&gt; to give Name-Number for a row, so the row below
        /// gives 'Acme-7'.
        /// </summary>
        protected override Func<string> FriendlyIDFunc => () => $"{Name}-{Number}";
    }

    [Fact]
    public void Friendly_ids_come_from_one_column_several_columns_or_an_entity()
    {
        // Number is a long here although Vendor.Number is an int. Empty, Blank and Ordered cover
        // the null, whitespace and date cases below.
        var row = new Dictionary<string, object> { ["Name"] = "Acme", ["Number"] = 7L, ["Empty"] = null!, ["Blank"] = " ", ["Ordered"] = new DateTime(2026, 3, 1) };

        Assert.Equal("Acme", new SingleColumnFriendlyIDCalculator("Name").CalculateFriendlyID(row));
        // A format string applies to a DateTime value, so 1 March 2026 with yyyy-MM gives 2026-03.
        Assert.Equal("2026-03", new SingleColumnFriendlyIDCalculator("Ordered", "yyyy-MM").CalculateFriendlyID(row));
        // A null value throws ArgumentNullException naming the column, a missing column throws
        // ArgumentException, and a whitespace value throws a plain Exception.
        Assert.Equal("Empty", Assert.Throws<ArgumentNullException>(() => new SingleColumnFriendlyIDCalculator("Empty").CalculateFriendlyID(row)).ParamName);
        Assert.Throws<ArgumentException>(() => new SingleColumnFriendlyIDCalculator("Missing").CalculateFriendlyID(row));
        Assert.Throws<Exception>(() => new SingleColumnFriendlyIDCalculator("Blank").CalculateFriendlyID(row));

        // Null columns are skipped and the rest are joined with '/': Name, then Ordered as
        // 20260301, then Number, giving Acme/20260301/7.
        Assert.Equal("Acme/20260301/7", new MultipleColumnFriendlyIDCalculator('/', "Name", "Empty", "Ordered", "Number").WithDateFormat("yyyyMMdd").CalculateFriendlyID(row));
        // When every column is null or blank there is nothing to join, so a plain Exception is
        // expected. A calculator with no columns at all is refused when it is constructed.
        Assert.Throws<Exception>(() => new MultipleColumnFriendlyIDCalculator("Empty", "Blank").CalculateFriendlyID(row));
        Assert.Throws<ArgumentException>(() => new MultipleColumnFriendlyIDCalculator());

        Assert.Equal("Acme-7", FriendlyIDCalculatorFactory.ForEntity<Vendor>().CalculateFriendlyID(row));
    }

    [Fact]
    public void Aggregates_sum_or_average_the_numbers_of_each_group_and_join_its_texts()
    {
        var rows = new List<IDictionary<string, object>>
        {
            new Dictionary<string, object> { ["Region"] = "N", ["Qty"] = 3, ["Amount"] = 1.5m, ["Big"] = 10L, ["Note"] = "a" },
            new Dictionary<string, object> { ["Region"] = "N", ["Qty"] = 4, ["Amount"] = 2.5m, ["Big"] = 20L, ["Note"] = "b" },
            new Dictionary<string, object> { ["Region"] = "S", ["Qty"] = 5, ["Amount"] = 1m, ["Big"] = 1L, ["Note"] = "" },
        };

        // Rows are grouped by Region in first-seen order, giving N and S.
        var sums = rows.ComputeAggregate(new[] { "Region" }, AggregateOperation.Sum).ToList();
        Assert.Equal(2, sums.Count);
        // Sum keeps the type of each value. For N, Qty 3+4=7 stays int, Amount 1.5+2.5=4.0 stays
        // decimal and Big 10+20=30 stays long, while texts are joined with commas as a,b.
        Assert.Equal(("N", 7, 4.0m, 30L, "a,b"), ((string)sums[0]["Region"], (int)sums[0]["Qty"], (decimal)sums[0]["Amount"], (long)sums[0]["Big"], (string)sums[0]["Note"]));

        var averages = rows.ComputeAggregate(new[] { "Region" }, AggregateOperation.Average).ToList();
        // Average gives decimals: Qty (3+4)/2=3.5 and Amount (1.5+2.5)/2=2.0. With round: true,
        // 3.5 is expected to become 4.
        Assert.Equal((3.5m, 2.0m), ((decimal)averages[0]["Qty"], (decimal)averages[0]["Amount"]));
        Assert.Equal(4m, rows.ComputeAggregate(new[] { "Region" }, AggregateOperation.Average, round: true).First()["Qty"]);
        // With no rows there are no groups.
        Assert.Empty(new List<IDictionary<string, object>>().ComputeAggregate(new[] { "Region" }, AggregateOperation.Sum));
    }
}
