using Humanizer;

namespace TELTATRO.CRUD.Core.Compliance;

public static class ColumnStandardizer
{
	/// <summary>
	/// Replaces "#" with "Number" and then dehumanizes, e.g. "Order #" gives "OrderNumber".
	/// </summary>
	public static string GetStandardColumnNameFrom(string sourceColumnName)
	{
		string prefix = ""; //currently prefix is empty because it's not considered
		var replace = sourceColumnName.Replace("#","Number");
		var result = replace.Dehumanize();
		var finalResult = result + prefix; //empty concatenation for now
		return finalResult;
	}
}
