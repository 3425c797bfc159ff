// Stand-in for TELTATRO.Messaging.Core.Workflow.Trigger of the maker's TELTATRO.Messaging.Core
// library, written from its callers (the data stores of 001, 002, 004 and 007's DataList).
namespace TELTATRO.Messaging.Core.Workflow.Trigger
{
    /// <summary>A workflow trigger on a data list, owned by one tenant.</summary>
    public abstract class DataListWorkflowTriggerBase
    {
        public string TenantCode { get; set; } = "";
    }

    /// <summary>The triggers known to the process, by data list name.</summary>
    public class WorkflowTriggerCatalog
    {
        public static WorkflowTriggerCatalog Instance { get; } = new();

        private readonly List<(string DataListName, object Trigger)> _triggers = new();

        public void Add(string dataListName, object trigger)
        {
            lock (_triggers) _triggers.Add((dataListName, trigger));
        }

        public IEnumerable<T> GetWorkflowTriggersOf<T>(string dataListName)
        {
            lock (_triggers)
                return _triggers.Where(t => string.Equals(t.DataListName, dataListName, StringComparison.OrdinalIgnoreCase))
                    .Select(t => t.Trigger).OfType<T>().ToList();
        }
    }
}
