/*
 * Defines the process log filter as a single shared instance. Its private constructor adds sixteen
 * field names to the _fields collection inherited from CommonDataLogFilter, and these names are
 * the same sixteen keys that ProcessLogReader maps to columns.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging
{
    /// <summary>
    /// Представляет фильтр для поиска по журналу процессов.
	/// </summary>
    internal sealed class ProcessLogFilter : CommonDataLogFilter
    {
        /// <summary>
        /// The constructor is private, so this is the only instance; ProcessLogReader puts it into
        /// its static filter list.
        /// </summary>
        public static readonly ProcessLogFilter Instance = new ProcessLogFilter();

        private ProcessLogFilter()
        {
            // Each name must match a key in ProcessLogReader.FillFilterOperandFields exactly, or
            // the filter and the column map will disagree.
            _fields.Add("PK");
            _fields.Add("Task");
            _fields.Add("StartDate");
            _fields.Add("EndDate");
            _fields.Add("Process");
            _fields.Add("MainProcess");
            _fields.Add("ActiveAction");
            _fields.Add("ParentActiveAction");
            _fields.Add("Procedure");
            _fields.Add("State");
            _fields.Add("Transition");
            _fields.Add("Event");
            _fields.Add("ThreadId");
            _fields.Add("ThreadCount");
            _fields.Add("TaskCount");
            _fields.Add("Result");
        }
    }
}
