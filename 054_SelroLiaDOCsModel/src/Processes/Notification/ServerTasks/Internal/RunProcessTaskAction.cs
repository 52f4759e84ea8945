/*
 * Server task that starts a business process. It checks the process status and, when the status is
 * Run, clears the other tasks and active actions of that process. Under a per-process lock it
 * marks the process as Run, registers its duration and creates one active action for each begin
 * state named in the routing table. It then raises the start event and, if that succeeds, enters
 * each begin state with its new active action. OnLoadProcess adds the relations that Executing
 * reads, so the task needs the process loaded with those settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using SelroLia.DOCs.Model.Notification.ServerTasks;
using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.ProcessActions;

namespace SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal
{
	using Resources = SelroLia.DOCs.Model.Processes.Resources.Strings.Texts;

	public class RunProcessTaskAction : ProcessesTaskAction
	{
		#region Конструкторы

		public RunProcessTaskAction()
		{
		}

		public RunProcessTaskAction(RunProcessContextData data)
			: base(data)
		{
		}

		#endregion

		#region Свойства

		/// <inheritdoc />
		public override string Name => Resources.RunOfBusinessProcessText;

		/// <summary>
		/// Получает индивидуальные данные задачи.
		/// </summary>
		[XmlIgnore]
		public RunProcessContextData Data => base.Data as RunProcessContextData;

		#endregion

		/// <inheritdoc />
		protected override (bool success, string errorText) Executing()
		{
			var connection = Data.Connection;
			var process = Data.Process ?? throw new ArgumentNullException(@"process");

			// Only a process not started yet (Running, the status a generated process has) or already
			// running may be started. Any other status is rejected as already running.
			switch (process.StatusType)
			{
				case ProcessReferenceObject.StatusTypes.Running:
					break;

				case ProcessReferenceObject.StatusTypes.Run:
					// Every task of this process except the one now executing is deleted, so tasks
					// left over from the earlier run do not act on the restarted process.
					ServerTaskManager.DeleteTasks(new ProcessServerTaskManager(Data.Connection).GetTasks(process.Guid).Where(t => t.Guid != Task.Guid).ToArray());
					var activeActions = process.StorageActiveActions.ToArray();
					foreach (var action in activeActions)
						ActiveActionManager.TryDelete(action, process.Guid);
					// The link is cleared only when there was something to delete.
					if (activeActions.Length > 0)
						process.ActiveActionsLink.Clear();
					break;

				default:
					throw new InvalidOperationException(Resources.ProcessIsAlreadyRunningException);
			}

			var procedure = process.StorageProcedure ?? throw new ArgumentNullException(@"process.Procedure");
			// The begin states are loaded together with their branches in one relation tree before
			// the lock is taken, so the later FindState and Enter calls have them at hand.
			var beginStates = procedure.ProcedureStatesReference.FindByClass(StateTypes.Keys.Begin).ToArray();
			if (beginStates.Length > 0)
			{
				var statesTree = new RelationTree(beginStates);
				var groupSettings = beginStates[0].Reference.LoadSettings.Clone();
				groupSettings.AddRelation(StateObject.Groups.Branches);
				statesTree.Fill(groupSettings);
			}

			// One active action per routing entry is expected, so the table size sets the
			// capacity.
			var createdActiveActions = new Dictionary<StateObject, ActiveActionReferenceObject>(Data.ObjectsRoutingTable.Count);

			var metadataReference = ProcessesReferencesStorage.Get<ActiveActionsReference>(Data);

			// The lock is keyed by the process Guid, so two tasks for the same process cannot
			// change its state at the same time.
			lock (ProcessStateLocker.GetLockObject(process.Guid))
			{
				ReferenceObjectExtensions.ModifyActual(ref process, p =>
				{
					// The old parent action and its data are read before the status changes, so
					// CopyRuntimeData below can carry its runtime values into each new active
					// action.
					var oldParentActiveAction = process.StorageParentActiveAction;
					var oldActionData = oldParentActiveAction?.GetData();

					process.StatusType = ProcessReferenceObject.StatusTypes.Run;

					var duration = ProcessNativeManager.CalculateDuration(new EventContext(procedure, Data), procedure, ProcedureReferenceObject.FieldKeys.Duration);

					EventsManager.Duration.RegisterGlobal(Data, process.SystemFields.CreationDate, duration);

					var process_run = ProcessesReferencesStorage.Get<ProcessActionsReference>(Data);

					var processActionData = process_run.CreateRunAction(Data.ParentProcessActionGuid, null, process, oldParentActiveAction);

					foreach (var entry in Data.ObjectsRoutingTable)
					{
						var begin = procedure.FindState(entry.Key);

						// Each routing key must resolve to a state of the begin class in this
						// procedure; any other key aborts the whole run.
						if (begin == null || !begin.Class.IsBegin)
							throw new InvalidOperationException(@"Null begin state");

						var objects = entry.Value;

						var activeActionData = new ActiveActionData(connection)
						{
							Action = processActionData,
							ObjectsList = objects,
							Comments = Data.Comments,
							Variables = Data.LocalVariables
						};

						ActiveActionManager.CopyRuntimeData(activeActionData, oldActionData);

						var activeAction = metadataReference.CreateReferenceObject();

						activeAction.TryEndChanges(aa =>
						{
							activeAction.StorageProcess = process;

							activeAction.ActiveStepType = ActiveActionReferenceObject.StepTypes.State;
							activeAction.StepGuid.Value = begin.Guid;
							activeAction.Name.Value = Resources.ActiveActionDefaultName;

							if (!activeAction.SaveData(activeActionData))
								throw new InvalidOperationException();
						});

						// Dictionary.Add throws if two routing entries resolve to the same begin
						// state.
						createdActiveActions.Add(begin, activeAction);
					}
				}, true);

				process.ActiveActionsLink.Clear();
			}

			// With an empty routing table the process has still been switched to Run before this
			// error is thrown.
			if (createdActiveActions.Count == 0)
				throw new InvalidOperationException(Resources.RunProcessTaskAction_RoutingTable_Error);

			var result = ProcessEventContext.RaiseProcedureEvent(ProcessEventsProvider.StartProcessEvent, Data);

			var success = result.Item1;
			var message = result.Item2;

			// If the start event fails, its message is returned and no begin state is entered; the
			// created active actions stay in place.
			if (!success)
				return (false, message);

			// States are entered only after the start event succeeds, one for each created active
			// action; a failed Enter stops the loop with an exception.
			foreach (var action in createdActiveActions)
			{
				if (!action.Key.Enter(action.Value))
					throw new InvalidOperationException();
			}

			return (true, null);
		}

		/// <summary>
		/// Adds the parent active action, the procedure with its Duration field and a check of the
		/// active actions link, matching what Executing reads from the process.
		/// </summary>
		protected override void OnLoadProcess(LoadSettings loadSettings)
		{
			loadSettings.AddRelation(ProcessReferenceObject.Relations.ParentActiveAction);
			loadSettings.CheckLink(ProcessReferenceObject.Relations.ActiveActions, false);
			var procedureSettings = (LoadSettings)loadSettings.AddRelation(ProcessReferenceObject.Relations.Procedure);
			ProcedureLoadSettings.FillMin(procedureSettings);
			procedureSettings.Add(ProcedureReferenceObject.FieldKeys.Duration);
		}
	}
}
