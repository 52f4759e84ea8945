/*
 * Holds the data of a process-start event in serializable form. The routing table is flattened
 * into entries, each a stage Guid plus a list of objects, while comments and local variables are
 * carried as they are. The parent action is kept both as a Guid that is serialized and as an
 * object that XML ignores and that is resolved lazily from the Guid. Clearing the data cache also
 * clears the cache of every routed object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data.Internal;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ProcessActions;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Processes.Events.Contexts.Data
{
	/// <summary>
	/// Данные контекста события запуска процесса
	/// </summary>
	[Serializable]
	public class RunProcessContextData : BusinessProcessContextData
	{
		/// <summary>
		/// These backing fields may be null, but the getters below substitute an empty list or
		/// array, so readers never receive null, even after a null is assigned.
		/// </summary>
		private List<SerializableRoutingTableObject> _objectsRoutingTable;
		private TaskComment[] _comments;

		/// <summary>
		/// The Guid is the serialized identity, and the object is a cache rebuilt from it on
		/// demand.
		/// </summary>
		private Guid _parentProcessActionGuid;
		private ProcessActionReferenceObject _parentProcessAction;

		/// <summary>
		/// .ctor
		/// </summary>
		public RunProcessContextData()
		{
		}

		/// <summary>
		/// .ctor
		/// </summary>
		/// <param name="process">Бизнес-процесс</param>
		/// <param name="objectRT">Таблица маршрутизации объектов</param>
		public RunProcessContextData(ProcessReferenceObject process, RoutingTable objectRT)
			: base(process)
		{
			ObjectsRoutingTable = ConvertToList(objectRT);
		}

		/// <summary>
		/// Таблица маршрутизации объектов
		/// </summary>
		public List<SerializableRoutingTableObject> ObjectsRoutingTable
		{
			get => _objectsRoutingTable ?? (_objectsRoutingTable = new List<SerializableRoutingTableObject>());
			set => _objectsRoutingTable = value;
		}

		/// <summary>
		/// Комментарии
		/// </summary>
		public TaskComment[] Comments
		{
			get => _comments ?? (_comments = Array.Empty<TaskComment>());
			set => _comments = value;
		}

		/// <summary>
		/// Unique identifier of the parent action
		/// </summary>
		[XmlAttribute]
		public Guid ParentProcessActionGuid
		{
			get => _parentProcessActionGuid;
			set
			{
				_parentProcessActionGuid = value;
				// Dropping the cached object forces the getter to resolve the new Guid on the next
				// read.
				_parentProcessAction = null;
			}
		}

		/// <summary>
		/// Parent action
		/// </summary>
		[XmlIgnore]
		public ProcessActionReferenceObject ParentProcessAction
		{
			get
			{
				// A cached action that reports IsNotActual is discarded so that it is looked up
				// again.
				if (_parentProcessAction?.IsNotActual ?? false)
					_parentProcessAction = null;

				if (_parentProcessAction == null && _parentProcessActionGuid != Guid.Empty)
				{
					// A lookup happens only for a non-empty Guid, so Guid.Empty yields null. If
					// the Guid is not found, the cache stays null and the search repeats on every
					// read.
					var actions = ProcessesReferencesStorage.GetActionsIfSystem(this);
					_parentProcessAction = actions.Find(_parentProcessActionGuid);
				}

				return _parentProcessAction;
			}
			set
			{
				_parentProcessAction = value;
				// Keeps the Guid in step with the object so that serialization records it; a null
				// action maps to Guid.Empty.
				_parentProcessActionGuid = value != null ? value.Guid : Guid.Empty;
			}
		}

		/// <summary>
		/// Значения локальных переменных процесса
		/// </summary>
		public ProcessVariableCollection LocalVariables { get; set; }

		/// <inheritdoc />
		protected internal override void ClearDataCache(bool unregisterData)
		{
			base.ClearDataCache(unregisterData);

			// Each entry's Value is its list of objects, and null items are skipped.
			foreach (var rtObject in ObjectsRoutingTable)
			foreach (var objectInfo in rtObject.Value.Where(oi => oi != null))
				objectInfo.ClearDataCache();
		}

		/// <summary>
		/// Преобразует таблицу маршрутизации в список для сериализации
		/// </summary>
		/// <param name="routingTable">Таблица маршрутизации</param>
		/// <returns>Входящая таблица маршрутизации в сериализуемом виде</returns>
		protected virtual List<SerializableRoutingTableObject> ConvertToList(RoutingTable routingTable)
		{
			// Each usable row becomes one entry keyed by its stage Guid. Example: a transition row
			// to stage S with two sub-rows, a plain reference object A and a workflow object B
			// whose IsEngaged is false, gives (S.Guid, [info(A, true), info(B, false)]).
			var objectRoutingTable = new List<SerializableRoutingTableObject>();

			foreach (var stageTableObject in routingTable)
			{
				StateObject stage = null;
				// A transition row contributes its target state, and any other row counts only if
				// its value is itself a state. Rows that resolve to no state are dropped.
				if (stageTableObject is TransitionRoutingTableObject rt)
					stage = rt.Value;
				else if (stageTableObject?.Value is StateObject so)
					stage = so;

				if (stage == null)
					continue;

				var objects = new List<ObjectInfo>();
				if (stageTableObject.SubTable != null)
					foreach (var objectTableObject in stageTableObject.SubTable)
					{
						// Sub-rows whose value is not a reference object are ignored.
						if (objectTableObject?.Value is not ReferenceObject objectRef)
							continue;

						// Objects count as engaged by default; only a workflow row can mark one as
						// not engaged, through IsEngaged.
						var value = objectTableObject is not WorkflowObjectRoutingTableObject wo || wo.IsEngaged;
						var objectInfo = ObjectInfo.Create(objectRef, value, false);
						// ObjectInfo.Create can return null, and such objects are left out. The
						// stage entry is still added, possibly with an empty list.
						if (objectInfo != null)
							objects.Add(objectInfo);
					}

				objectRoutingTable.Add(new SerializableRoutingTableObject(stage.Guid, objects));
			}

			return objectRoutingTable;
		}
	}
}
