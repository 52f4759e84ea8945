/*
 * Wraps one row of the process log table as a read-only record, with a matching set of searchable
 * field descriptors. The constructor copies every column for the given row into get-only
 * properties. Related reference objects are looked up through the manager's references only when a
 * property is first read. Duration is computed once, from the start and end times.
 * ProcessLogFields lists the columns as LogField descriptors, and their names match the ProcessLog
 * properties where nameof is used.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Model.Logging.Search;
using SelroLia.DOCs.Model.Processes.Resources;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Model.Processes.Logging
{
	public sealed class ProcessLog
	{
		/// <summary>
		/// Each lookup result is cached inside a Tuple, so a null field means "not looked up yet",
		/// while a Tuple holding null means "looked up and not found". A failed lookup is therefore
		/// not repeated on later reads.
		/// </summary>
		private Tuple<ProcessReferenceObject> _process;
		private Tuple<ProcessReferenceObject> _mainProcess;
		private Tuple<ProcedureReferenceObject> _procedure;
		private Tuple<StateObject> _state;
		private Tuple<BranchObject> _transition;


		/// <summary>
		/// All values come from the given row of the mapping. Only manager is checked for null, and
		/// table is used as given.
		/// </summary>
		internal ProcessLog(ProcessLogManager manager, ProcessLogMapping table, Int32 row)
		{
			Manager = manager ?? throw new ArgumentNullException(nameof(manager));

			Id = table.GetId(row);
			TaskGuid = table.GetTask(row);
			// The stored times are converted to local time, so StartDate, EndDate and Duration all
			// use local time.
			StartDate = table.GetStartDate(row).ToLocalTime();
			EndDate = table.GetEndDate(row)?.ToLocalTime();

			ProcessGuid = table.GetProcess(row);
			MainProcessGuid = table.GetMainProcess(row);
			ActiveActionGuid = table.GetActiveAction(row);
			ParentActiveActionGuid = table.GetParentActiveAction(row);

			ProcedureGuid = table.GetProcedure(row);
			StateGuid = table.GetState(row);
			TransitionGuid = table.GetTransition(row);

			// The stored integer is cast straight to the enum, so a value with no named member is
			// kept as that raw number.
			Event = (ProcessTaskEvent) table.GetEvent(row);
			ThreadId = table.GetThreadId(row);
			ThreadCount = table.GetThreadCount(row);
			TaskCount = table.GetTaskCount(row);
			Result = table.GetResult(row);

			// While the task has no end time, duration keeps its default of zero.
			if (EndDate != null)
			{
				duration = EndDate.Value - StartDate;

				// A negative span is clamped to zero. For example, a start of 10:00:05 and an end
				// of 10:00:03 give minus two seconds, which becomes TimeSpan.Zero.
				if (Duration.Ticks < 0)
				{
					duration = default;
				}
			}
		}


		public ProcessLogManager Manager { get; }

		public Int64 Id { get; }
		public Guid TaskGuid { get; }
		public DateTime StartDate { get; }
		public DateTime? EndDate { get; }

		// Duration
		private readonly TimeSpan duration;
		public TimeSpan Duration => duration;


		public Guid ProcessGuid { get; }
		/// <summary>
		/// The process is found by its Guid on first read and cached, including a null result.
		/// </summary>
		public ProcessReferenceObject Process => (_process ?? (_process = Tuple.Create(Manager.ProcessesReference.Find(ProcessGuid)))).Item1;

		public Guid MainProcessGuid { get; }
		public ProcessReferenceObject MainProcess => (_mainProcess ?? (_mainProcess = Tuple.Create(Manager.ProcessesReference.Find(MainProcessGuid)))).Item1;

		public Guid ActiveActionGuid { get; }
		public Guid ParentActiveActionGuid { get; }

		public Guid ProcedureGuid { get; }
		public ProcedureReferenceObject Procedure => (_procedure ?? (_procedure = Tuple.Create(Manager.ProceduresReference.Find(ProcedureGuid)))).Item1;

		public Guid StateGuid { get; }
		/// <summary>
		/// An empty StateGuid gives null without a lookup. Otherwise the state is searched only
		/// within the resolved Procedure, so a missing procedure also yields null.
		/// </summary>
		public StateObject State => (_state ?? (_state = Tuple.Create(StateGuid == default ? null : Procedure?.ProcedureStatesReference.Find(StateGuid)))).Item1;

		public Guid TransitionGuid { get; }
		/// <summary>
		/// The transition is searched among the branches of the resolved State, so it depends on
		/// both Procedure and State resolving first.
		/// </summary>
		public BranchObject Transition => (_transition ?? (_transition = Tuple.Create(TransitionGuid == default ? null : State?.BranchesReference.Find(TransitionGuid)))).Item1;

		public ProcessTaskEvent Event { get; }
		public Int32 ThreadId { get; }
		public Int32 ThreadCount { get; }
		public Int32 TaskCount { get; }
		public String Result { get; }


		public override String ToString()
		{
			// Event is shown through EnumToString and Duration uses the TimeSpan default format,
			// so an unfinished task shows 00:00:00.
			return $"{Id} {ProcessGuid} {Event.EnumToString()} {Duration}";
		}
	}

	/// <summary>
	/// Holds only static field descriptors, and the protected constructor lets it be derived from
	/// but not created directly.
	/// </summary>
	public abstract class ProcessLogFields : LogFields
	{
		protected ProcessLogFields()
		{

		}

		/// <summary>
		/// Task, ActiveAction and ParentActiveAction use literal names, because ProcessLog exposes
		/// these as TaskGuid, ActiveActionGuid and ParentActiveActionGuid.
		/// </summary>
		public static readonly LogField Task = new LogField("Task", Texts.TaskColumnName, Model.Structure.ParameterType.UniqueIdentifier);
		public static readonly LogField StartDate = new LogField(nameof(ProcessLog.StartDate), Texts.StartTime, Model.Structure.ParameterType.DateTimeWithOffsetTypeInstance);
		public static readonly LogField EndDate = new LogField(nameof(ProcessLog.EndDate), Texts.EndTime, Model.Structure.ParameterType.DateTimeWithOffsetTypeInstance);

		/// <summary>
		/// The trailing arguments tie Process, MainProcess and Procedure to system parameter
		/// groups, and tie the active action fields to the active actions reference Guid.
		/// </summary>
		public static readonly LogField Process = new LogField(nameof(ProcessLog.Process), Resources.Strings.Texts.ProcessText, Model.Structure.ParameterType.UniqueIdentifier, null, false, SystemParameterGroups.Processes);
		public static readonly LogField MainProcess = new LogField(nameof(ProcessLog.MainProcess), Resources.Strings.Texts.MainProcess, Model.Structure.ParameterType.UniqueIdentifier, null, false, SystemParameterGroups.Processes);
		public static readonly LogField ActiveAction = new LogField("ActiveAction", Resources.Strings.Texts.ActiveAction, Model.Structure.ParameterType.UniqueIdentifier, null, false, ActiveActionsReference.ReferenceGuid);
		public static readonly LogField ParentActiveAction = new LogField("ParentActiveAction", Resources.Strings.Texts.ParentActiveAction, Model.Structure.ParameterType.UniqueIdentifier, null, false, ActiveActionsReference.ReferenceGuid);

		public static readonly LogField Procedure = new LogField(nameof(ProcessLog.Procedure), Resources.Strings.Texts.ProcedureText, Model.Structure.ParameterType.UniqueIdentifier, null, false, SystemParameterGroups.Procedures);
		public static readonly LogField State = new LogField(nameof(ProcessLog.State), Texts.StateText, Model.Structure.ParameterType.UniqueIdentifier);
		public static readonly LogField Transition = new LogField(nameof(ProcessLog.Transition), Resources.Strings.Texts.TransitionText, Model.Structure.ParameterType.UniqueIdentifier);

		/// <summary>
		/// Event is stored as Int, and the enum type is passed so the stored number can be shown as
		/// a ProcessTaskEvent member.
		/// </summary>
		public static readonly LogField Event = new LogField(nameof(ProcessLog.Event), Texts.Event, Model.Structure.ParameterType.Int, typeof(ProcessTaskEvent));
		public static readonly LogField ThreadId = new LogField(nameof(ProcessLog.ThreadId), Texts.ThreadId, Model.Structure.ParameterType.Int);
		public static readonly LogField ThreadCount = new LogField(nameof(ProcessLog.ThreadCount), Texts.ThreadCount, Model.Structure.ParameterType.Int);
		public static readonly LogField TaskCount = new LogField(nameof(ProcessLog.TaskCount), Texts.TaskCount, Model.Structure.ParameterType.Int);

		public static readonly LogField Result = new LogField(nameof(ProcessLog.Result), Texts.ResultText, Model.Structure.ParameterType.NVarChar);

		/// <summary>
		/// Id is not declared in this class and is inherited from LogFields. The array order sets
		/// the order in which the fields are listed.
		/// </summary>
		public static readonly LogField[] All = new[]
		{
			Id, Task, StartDate, EndDate,
			Process, MainProcess, ActiveAction, ParentActiveAction,
			Procedure, State, Transition,
			Event, ThreadId, ThreadCount, TaskCount, Result
		};
	}
}
