/*
 * Links a process reference object to its extended data, which is kept as XML in the process's
 * VariablesData field. GetExtendedData parses that field and, for a process that has a procedure
 * and a nonzero status, builds the variable collection when missing and merges the procedure's
 * variables into it. SetExtendedData serializes data back into the field. The adapter's key,
 * version and edit date come from the process, and the task send mode falls back to the
 * procedure's when the manager holds no process data.
 */
using System;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.References.ProcessActions;
using SelroLia.DOCs.Model.Processes.Events.Handlers;
using SelroLia.DOCs.Model.Processes.Variables;

namespace SelroLia.DOCs.Model.Processes.Objects
{
	internal sealed class ProcessExtendedDataAdapter : ExtendedDataAdapter, IProcessExtendedDataAdapter
	{
		/// <summary>
		/// The base receives the procedure found through GetProcedure; the null check on process
		/// runs only after that call, which returns null for a null process.
		/// </summary>
		public ProcessExtendedDataAdapter(ProcessReferenceObject process) : base(ProcessExtendedData.GetProcedure(process))
		{
			Process = process ?? throw new ArgumentNullException("process");
			Connection = process.Reference.Connection;
		}

		public sealed override IEnumerable<ProcessEventHandlerCollection> Handlers
		{
			get
			{
				return ExtendedDataManager.GetHandlers(Process);
			}
		}

		public ProcessReferenceObject Process { get; private set; }

		public TaskSendMode TaskSendMode
		{
			get
			{
				// Until the manager holds ProcessExtendedData, the mode is taken from the
				// procedure.
				if (!(ExtendedDataManager.Data is ProcessExtendedData data))
				{
					return Procedure.TaskSendMode;
				}

				return data.TaskSendMode;
			}
		}

		public ProcessExtendedData Data
		{
			set
			{
				ExtendedDataManager.Data = value;
			}
		}

		internal override BaseExtendedData CreateExtendedData()
		{
			return new ProcessExtendedData(Process);
		}

		internal override ExtendedDataManager CreateExtendedDataManager()
		{
			// A plain ExtendedDataManager is used, stamped with the process's version and edit
			// date.
			return new ExtendedDataManager(Process.Reference.Connection, Process.SystemFields.Version, Process.SystemFields.EditDate);
		}

		internal override BaseExtendedData GetExtendedData()
		{
			var process = Process;
			var variablesData = process.VariablesData.Value;
			var data = new ProcessExtendedData(Process);

			if (!string.IsNullOrEmpty(variablesData))
			{
				try
				{
					var reader = XDocument.Parse(variablesData).Root.CreateReader();
					// Moves the reader onto the root element before ReadXml reads its attributes.
					reader.Read();
					((IXmlSerializable)data).ReadXml(reader);
				}
				catch (Exception e)
				{
					// Any parse or read failure is rethrown with the raw XML attached.
					throw new XmlDataException(variablesData, e);
				}
			}

			var procedure = process.StorageProcedure;

			// A process with status type 0 or without a procedure gets only what the stored XML
			// holds.
			if (procedure != null && process.StatusType != 0)
			{
				if (data.Variables.Variables == null)
				{
					// Stored data with no variable collection gets one built from the procedure.
					SetDataVariables(data, process, procedure);
				}

				var processVariables = data.Variables.Variables.GetRelatedCollection(process);
				var procedureVariables = procedure.ExtendedDataAdapter.Variables;

				if (procedureVariables != null)
				{
					// Procedure variables bound to a master process are first taken as the
					// collection related to this process.
					if (procedureVariables.MasterProcess != Guid.Empty)
					{
						procedureVariables = procedureVariables.GetRelatedCollection(process);
					}

					processVariables.Merge(procedureVariables);
				}
			}

			return data;
		}

		private void SetDataVariables(ProcessExtendedData data, ProcessReferenceObject process, ProcedureReferenceObject procedure)
		{
			var processVariables = new ProcessVariableCollection(Connection);

			BaseVariablesHelper.CreateVariablesCollection(processVariables, procedure, null, null);
			processVariables.Context = new ProcessVariableCollectionContext();

			ProcedureReferenceObject procedureFromState = null;
			StateObject state = null;
			var parentActiveAction = process.StorageParentActiveAction;

			if (parentActiveAction != null)
			{
				try
				{
					// The state GUID comes from the parent active action's state action; a cast or
					// lookup failure drops to the catch, leaving no source procedure or state.
					var stateGuid = (Guid)((StateProcessActionReferenceObject)parentActiveAction.GetData().Action).StateGuid;
					procedureFromState = parentActiveAction.StorageProcess?.StorageProcedure;
					state = procedureFromState?.FindState(stateGuid);
				}
				catch
				{
					procedureFromState = null;
					state = null;
				}
			}

			// Binds the collection to this process, with the procedure and, when found, the
			// parent's procedure and state.
			processVariables.SetProcessUsing(process.Guid, new ProcessVariableCollectionContext(procedure, procedureFromState, state));

			if (processVariables.MasterProcess == Guid.Empty)
			{
				// If binding left no master process, this process becomes the master.
				processVariables.MasterProcess = process.Guid;
			}

			// The stored collection is the clone, not the working collection.
			data.Variables.Variables = (ProcessVariableCollection)processVariables.Clone();
		}

		internal override string SerializeExtendedData(BaseExtendedData data)
		{
			if (!(data is ProcessExtendedData extendedData))
			{
				// Only process data can be serialized by this adapter.
				throw new InvalidOperationException();
			}

			return XmlSerializerManager.Serialize(extendedData, Process.Reference.Connection, true, true);
		}

		internal override void SetExtendedData(BaseExtendedData data)
		{
			Process.VariablesData.Value = SerializeExtendedData(data);
		}

		internal override Guid GetKey()
		{
			return Process.Guid;
		}

		internal override int GetVersion()
		{
			return Process.SystemFields.Version;
		}

		internal override DateTime GetEditDate()
		{
			return Process.SystemFields.EditDate;
		}

		internal override void Dispose()
		{
			if (Process == null)
			{
				return;
			}

			// The process clears its adapter before the reference is dropped; a second Dispose
			// returns early because Process is then null.
			Process.ClearExtendedDataAdapter();
			Process = null;
		}

		internal override void UnregisterExtendedDataManager()
		{
			// Uses the process GUID, the same value GetKey returns.
			UnregisterExtendedDataManager(Process.Guid);
		}
	}
}
