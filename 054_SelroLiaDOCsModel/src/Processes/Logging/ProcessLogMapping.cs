/*
 * Binds the sixteen process log columns of one table by name in the constructor and freezes each,
 * so the per-row getters read values by row index without any name lookup. A mapping belongs to
 * the table it was built from; its getters take a row index of that table and return the typed
 * value of one column. Each getter's type must agree with the type given to Find for that column.
 */
using System;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Model.Processes.Logging
{
	/// <summary>
	/// Resolves the process log columns (as <see cref="ProcessWriteLogManager"/> writes them) once, so
	/// that per-row reads of <see cref="ProcessLog"/> skip the name lookup.
	/// </summary>
	internal sealed class ProcessLogMapping
	{
		private readonly FrozenDynamicDataColumn<long> _idColumn;
		private readonly FrozenDynamicDataColumn<Guid> _taskColumn;
		private readonly FrozenDynamicDataColumn<DateTime> _startDateColumn;
		private readonly FrozenDynamicDataColumn<DateTime?> _endDateColumn;
		private readonly FrozenDynamicDataColumn<Guid> _processColumn;
		private readonly FrozenDynamicDataColumn<Guid> _mainProcessColumn;
		private readonly FrozenDynamicDataColumn<Guid> _activeActionColumn;
		private readonly FrozenDynamicDataColumn<Guid> _parentActiveActionColumn;
		private readonly FrozenDynamicDataColumn<Guid> _procedureColumn;
		private readonly FrozenDynamicDataColumn<Guid> _stateColumn;
		private readonly FrozenDynamicDataColumn<Guid> _transitionColumn;
		private readonly FrozenDynamicDataColumn<int> _eventColumn;
		private readonly FrozenDynamicDataColumn<int> _threadIdColumn;
		private readonly FrozenDynamicDataColumn<int> _threadCountColumn;
		private readonly FrozenDynamicDataColumn<int> _taskCountColumn;
		private readonly FrozenDynamicDataColumn<string> _resultColumn;

		/// <summary>
		/// The table must hold every column named here with the matching value type: PK as long,
		/// the identifiers as Guid, the dates as DateTime, the counters and event as int, Result as
		/// string.
		/// </summary>
		public ProcessLogMapping(DynamicDataTable table)
		{
			_idColumn = table.Find<long>("PK").ToFrozen();
			_taskColumn = table.Find<Guid>("Task").ToFrozen();
			_startDateColumn = table.Find<DateTime>("StartDate").ToFrozen();
			// Only the end date is read as nullable, so a row may carry no end date while the
			// start date is always typed as present.
			_endDateColumn = table.Find<DateTime?>("EndDate").ToFrozen();
			_processColumn = table.Find<Guid>("Process").ToFrozen();
			_mainProcessColumn = table.Find<Guid>("MainProcess").ToFrozen();
			_activeActionColumn = table.Find<Guid>("ActiveAction").ToFrozen();
			_parentActiveActionColumn = table.Find<Guid>("ParentActiveAction").ToFrozen();
			_procedureColumn = table.Find<Guid>("Procedure").ToFrozen();
			_stateColumn = table.Find<Guid>("State").ToFrozen();
			_transitionColumn = table.Find<Guid>("Transition").ToFrozen();
			_eventColumn = table.Find<int>("Event").ToFrozen();
			_threadIdColumn = table.Find<int>("ThreadId").ToFrozen();
			_threadCountColumn = table.Find<int>("ThreadCount").ToFrozen();
			_taskCountColumn = table.Find<int>("TaskCount").ToFrozen();
			_resultColumn = table.Find<string>("Result").ToFrozen();
		}

		/// <summary>
		/// GetValue takes the row by reference, but row is this method's own parameter, so the
		/// caller's variable never changes; the same holds for every getter below.
		/// </summary>
		public long GetId(int row) => _idColumn.GetValue(ref row);

		public Guid GetTask(int row) => _taskColumn.GetValue(ref row);

		public DateTime GetStartDate(int row) => _startDateColumn.GetValue(ref row);

		public DateTime? GetEndDate(int row) => _endDateColumn.GetValue(ref row);

		public Guid GetProcess(int row) => _processColumn.GetValue(ref row);

		public Guid GetMainProcess(int row) => _mainProcessColumn.GetValue(ref row);

		public Guid GetActiveAction(int row) => _activeActionColumn.GetValue(ref row);

		public Guid GetParentActiveAction(int row) => _parentActiveActionColumn.GetValue(ref row);

		public Guid GetProcedure(int row) => _procedureColumn.GetValue(ref row);

		public Guid GetState(int row) => _stateColumn.GetValue(ref row);

		public Guid GetTransition(int row) => _transitionColumn.GetValue(ref row);

		/// <summary>
		/// The event is read as a plain int, not converted to any event type here.
		/// </summary>
		public int GetEvent(int row) => _eventColumn.GetValue(ref row);

		public int GetThreadId(int row) => _threadIdColumn.GetValue(ref row);

		public int GetThreadCount(int row) => _threadCountColumn.GetValue(ref row);

		public int GetTaskCount(int row) => _taskCountColumn.GetValue(ref row);

		/// <summary>
		/// Result is the only text column; its value comes back as stored, without parsing.
		/// </summary>
		public string GetResult(int row) => _resultColumn.GetValue(ref row);
	}
}
