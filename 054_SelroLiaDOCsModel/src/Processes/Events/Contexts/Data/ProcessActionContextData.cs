/*
 * Holds the event-context state for one business-process action. The active action and the process
 * action are stored as GUIDs, which serialize as XML attributes. The matching reference objects
 * are loaded lazily and cached; the cache is dropped when a GUID changes or when the cached object
 * reports IsNotActual. Local variables come from an owner context if there is one, otherwise from
 * the active action's stored data, and EndChangeVariablesCore writes changed ones back. Attached
 * (engaged) and appendant (not engaged) objects are edited in the active action's data and saved,
 * and HasChangedObjects is set so that Merge can push them to a mail task or an assignment.
 */
namespace SelroLia.DOCs.Model.Processes.Events.Contexts.Data
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Xml.Serialization;

	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Model.Macros;
	using SelroLia.DOCs.Model.Macros.ObjectModel;
	using SelroLia.DOCs.Model.Processes.Assignment.Extensions;
	using SelroLia.DOCs.Model.Processes.Mail;
	using SelroLia.DOCs.Model.Processes.Mail.Extensions;
	using SelroLia.DOCs.Model.Processes.Objects;
	using SelroLia.DOCs.Model.Processes.Objects.Interfaces;
	using SelroLia.DOCs.Model.Processes.Variables;
	using SelroLia.DOCs.Model.References;
	using SelroLia.DOCs.Model.References.ActiveAction;
	using SelroLia.DOCs.Model.References.ActiveActions;
	using SelroLia.DOCs.Model.References.Assignments;
	using SelroLia.DOCs.Model.References.Links.Extensions;
	using SelroLia.DOCs.Model.References.ProcessActions;
	using SelroLia.DOCs.Model.References.Processes;

	#endregion

	/// <summary>
	/// Данные контекста события: действие/операция.
	/// </summary>
	[Serializable]
	public abstract class ProcessActionContextData : BusinessProcessContextData
	{
		#region Fields

		/// <summary>
		/// Each GUID field is the persistent key; the object field beside it is a cache that is
		/// reloaded from the GUID on demand and reset to null when the GUID changes.
		/// </summary>
		private Guid _activeActionGuid;
		private ActiveActionReferenceObject _activeAction;
		private Guid _processActionGuid;
		private ProcessActionReferenceObject _processAction;
		private ProcessVariableCollection _localVariables;
		/// <summary>
		/// Separate lock objects let the active action and the process action be loaded or
		/// reassigned independently of each other.
		/// </summary>
		private readonly object _activeActionSync = new object();
		private readonly object _processActionSync = new object();

		#endregion

		#region Constructors

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ProcessActionContextData" />.
		/// </summary>
		public ProcessActionContextData()
		{
		}

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ProcessActionContextData" />.
		/// </summary>
		/// <param name="activeAction">Активное действие.</param>
		public ProcessActionContextData(ActiveActionReferenceObject activeAction)
			: base(activeAction?.StorageProcess)
		{
			// Assigning through the property also fills ActiveActionGuid and derives
			// ProcessActionGuid from the given active action.
			ActiveAction = activeAction;
		}

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ProcessActionContextData" />.
		/// </summary>
		/// <param name="data">Данные контекста события.</param>
		public ProcessActionContextData(ProcessActionContextData data)
			: base(data)
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Возвращает или задаёт глобальный уникальный идентификатор активного действия/операции.
		/// </summary>
		[XmlAttribute]
		public Guid ActiveActionGuid
		{
			get => _activeActionGuid;
			set
			{
				// An unchanged value returns early, so an already loaded cached object is kept.
				if (_activeActionGuid == value)
				{
					return;
				}

				lock (_activeActionSync)
				{
					_activeActionGuid = value;
					// Dropping the cache makes the next ActiveAction read load the object that
					// belongs to the new GUID.
					_activeAction = null;
				}
			}
		}

		/// <summary>
		/// Возвращает или задаёт глобальный уникальный идентификатор действия бизнес-процесса.
		/// </summary>
		[XmlAttribute]
		public Guid ProcessActionGuid
		{
			get => _processActionGuid;
			set
			{
				if (_processActionGuid == value)
				{
					return;
				}

				lock (_processActionSync)
				{
					_processActionGuid = value;
					// Dropping the cache makes the next ProcessAction read search for the new
					// GUID.
					_processAction = null;
				}
			}
		}

		/// <summary>
		/// Возвращает или задаёт активное действие.
		/// </summary>
		[XmlIgnore]
		public ActiveActionReferenceObject ActiveAction
		{
			get
			{
				// A cached object marked as not actual is discarded, and it is reloaded below as
				// long as the GUID is still set.
				if (_activeAction?.IsNotActual ?? false)
				{
					_activeAction = null;
				}

				// The null test is repeated under the lock so that concurrent readers load the
				// object only once; an empty GUID skips loading and the getter returns null.
				if ((_activeAction == null) && (_activeActionGuid != Guid.Empty))
				{
					lock (_activeActionSync)
					{
						if (_activeAction == null)
						{
							// On the system connection the object is loaded through the shared
							// process storage while holding that storage's process-state lock; on
							// any other connection a new reference on the current connection is
							// searched without a storage.
							if (Connection.IsSystem)
							{
								ReferencesStorage storage = ProcessesReferencesStorage.GetStorage(this);
								lock (ProcessStateLocker.GetLockObject(storage))
								{
									LoadActiveAction(storage);
								}
							}
							else
							{
								ActiveActionsReference reference = new ActiveActionsReference(Connection);
								FindActiveAction(reference);
							}
						}
					}
				}

				return _activeAction;
			}
			set
			{
				if (_activeAction == value)
				{
					return;
				}

				lock (_activeActionSync)
				{
					_activeAction = value;
					// Null clears the GUID; a non-null value supplies its own Guid, and the
					// process action GUID it points to is taken below.
					_activeActionGuid = value == null
						? Guid.Empty
						: value.Guid;
				}

				// This runs outside the lock and goes through the ProcessActionGuid setter, which
				// also drops the cached process action when the GUID differs.
				ProcessActionGuid = value == null
					? Guid.Empty
					: value.GetProcessActionGuid();
			}
		}

		/// <summary>
		/// Возвращает или задаёт действие бизнес-процесса.
		/// </summary>
		[XmlIgnore]
		public ProcessActionReferenceObject ProcessAction
		{
			get
			{
				if (_processAction?.IsNotActual ?? false)
				{
					_processAction = null;
				}

				if ((_processAction == null) && (_processActionGuid != Guid.Empty))
				{
					lock (_processActionSync)
					{
						if (_processAction == null)
						{
							ProcessActionsReference reference = ProcessesReferencesStorage.GetActionsIfSystem(this);
							_processAction = reference.Find(_processActionGuid);
						}
					}
				}

				return _processAction;
			}
			set
			{
				if (_processAction == value)
				{
					return;
				}

				lock (_processActionSync)
				{
					_processAction = value;
					// Unlike the ActiveAction setter, this one leaves ActiveActionGuid untouched.
					_processActionGuid = value != null
						? value.Guid
						: Guid.Empty;
				}
			}
		}

		/// <summary>
		/// Возвращает переменные, созданные в данном действии.
		/// </summary>
		[XmlIgnore]
		public ProcessVariableCollection LocalVariables
		{
			get
			{
				// Once built, the collection stays cached until ClearDataCache, Copy, or a
				// successful write-back in EndChangeVariablesCore replaces it.
				if (_localVariables == null)
				{
					// The lock key is the process GUID plus the active action GUID, the same key
					// EndChangeVariablesCore uses when it writes variables back.
					lock (ProcessStateLocker.GetLockObject(ProcessGuid, ActiveActionGuid))
					{
						// The sources are tried in order. The owner context's collection comes
						// first, so nested contexts share one instance. Next come the variables
						// stored in the active action's data. Last is a new empty collection on
						// this connection when there is no active action.
						_localVariables = (_ownerData as ProcessActionContextData)?.LocalVariables
							?? ActiveAction?.GetData().Variables
							?? new ProcessVariableCollection(Connection);
					}
				}

				return _localVariables;
			}
		}

		/// <summary>
		/// Указывает изменялись ли объекты.
		/// </summary>
		[XmlIgnore]
		internal bool HasChangedObjects { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// Выбирает локальные переменные - которые изменялись в данном действии.
		/// </summary>
		/// <returns>Переменные.</returns>
		public ProcessVariableCollection SelectLocalChanges()
		{
			// A context with an owner reports the owner's changes, which matches LocalVariables
			// returning the owner's collection.
			if (_ownerData is ProcessActionContextData ownerData)
			{
				return ownerData.SelectLocalChanges();
			}

			return SelectLocalChangesInternal();
		}

		/// <summary>
		/// Загружает и кэширует активное действие.
		/// </summary>
		/// <param name="storage">Хранилище, в котором загружается активное действие. Если оно освобождено, берётся хранилище по умолчанию.</param>
		private void LoadActiveAction(ReferencesStorage storage)
		{
			// A disposed storage is replaced by the current storage for this context before use.
			if (storage.IsDisposed)
			{
				storage = ProcessesReferencesStorage.GetStorage(this);
			}

			ActiveActionsReference reference = storage.Get<ActiveActionsReference>(true);

			// The reference's load settings belong to the shared reference, so they are cleared
			// and rebuilt while the reference is locked.
			lock (reference)
			{
				reference.LoadSettings.Clear();

				FindActiveAction(reference, storage);
			}
		}

		/// <summary>
		/// Выбирает переменные, которые изменялись в данном действии.
		/// </summary>
		/// <returns>Переменные.</returns>
		private ProcessVariableCollection SelectLocalChangesInternal()
		{
			// Returns null when the variables were never loaded or nothing in them changed, so
			// Merge can skip them.
			if ((_localVariables != null) && (_localVariables.IsChanged || _localVariables.IsChangedValues))
			{
				return _localVariables;
			}

			return null;
		}

		/// <summary>
		/// Объединяет данные из <see cref="data" /> в _текущие_ данные.
		/// </summary>
		/// <param name="data">Данные контекста события, из которых выбираются объединяемые данные.</param>
		/// <param name="task">Назначение, которому передаются изменения объекта.</param>
		public void Merge(ProcessActionContextData data, ISupportTask task = null)
		{
			if (data == null)
			{
				throw new ArgumentNullException(nameof(data));
			}

			// Changed user variables from data are applied first, then its local variable changes,
			// then its attached objects.
			ProcessVariableCollection changedUserVariables = data.SelectChanges();
			if (changedUserVariables != null)
			{
				UserVariables.Update(changedUserVariables);
			}

			ProcessVariableCollection localChanges = data.SelectLocalChanges();
			if (localChanges != null)
			{
				VariableHelper.MergeChangeable(LocalVariables, localChanges);
			}

			// Objects are pushed only when a task is given. The flag on data is reset after the
			// sync so that the same changes are not pushed again; without a task the flag stays
			// set.
			if (data.HasChangedObjects && task != null)
			{
				ActiveActionData actionData = data.ActiveAction.GetData();
				MergeObjects(actionData.ObjectsList, task);

				data.HasChangedObjects = false;
			}
		}

		/// <summary>
		/// Объединяет объекты.
		/// </summary>
		/// <param name="objects">Прикреплённые объекты.</param>
		/// <param name="task">Назначение, которому передаются изменения объекта.</param>
		protected virtual
		void MergeObjects(List<ObjectInfo> objects, ISupportTask task)
		{
			// Task types other than a mail task or an assignment are ignored here; subclasses can
			// override this.
			if (task is ProcessMailTask mailTask)
			{
				mailTask.SyncAttachments(objects);
			}
			else if (task is ProcessAssignmentReferenceObject assignment)
			{
				assignment.SyncAttachments(objects);
			}
		}

		/// <summary>
		/// Ищет и загружает активное действие.
		/// </summary>
		/// <param name="reference">Ссылка, из которой берется активное действие.</param>
		/// <param name="storage">Хранилище, в которое добавляются объекты.</param>
		private void FindActiveAction(ActiveActionsReference reference, ReferencesStorage storage = null)
		{
			LoadSettings loadSettings = reference.LoadSettings;
			// The relation to the process's active actions is added to the load settings before
			// the search.
			loadSettings.AddRelation(ProcessReferenceObject.Relations.ActiveActions);

			if (storage != null)
			{
				// When a storage is given, loaded objects are bound to it as static references.
				loadSettings.SetStaticReferences(storage);
			}

			_activeAction = reference.Find(_activeActionGuid);
		}

		internal Guid GetStepGuid()
		{
			// The step GUID depends on the concrete context: the state GUID for a state context,
			// the transition GUID for a transition context, and empty for any other context.
			if (this is StateContextData stateData)
			{
				return stateData.StateGuid;
			}

			if (this is TransitionContextData transitionData)
			{
				return transitionData.TransitionGuid;
			}

			return Guid.Empty;
		}

		/// <summary>
		/// Both lists are read from the active action's stored data; with no active action an empty
		/// array is returned instead of null.
		/// </summary>
		internal virtual ReferenceObject[] GetAttachedObjects() => ActiveAction?.GetData().GetReferenceObjects() ?? Array.Empty<ReferenceObject>();
		internal virtual ReferenceObject[] GetAppendantObjects() => ActiveAction?.GetData().GetAppendantReferenceObjects() ?? Array.Empty<ReferenceObject>();

		internal void IncludeObject(ObjectAccessor @object) => IncludeObjects(@object.AsArray());

		internal void IncludeObjects(IEnumerable<ObjectAccessor> objects) => IncludeObjects(objects, true);

		internal void IncludeAppendantObject(ObjectAccessor @object)
		{
			// A default accessor is skipped here, whereas IncludeObject passes its argument
			// straight on.
			if (@object == default)
			{
				return;
			}

			IncludeAppendantObjects(new[] { @object });
		}

		internal void IncludeAppendantObjects(IEnumerable<ObjectAccessor> objects) => IncludeObjects(objects, false);

		/// <summary>
		/// isEngaged true adds attached objects and false adds appendant ones. Existing entries are
		/// checked only within the same kind, so one object can be both attached and appendant.
		/// </summary>
		protected virtual void IncludeObjects(IEnumerable<ObjectAccessor> objects, bool isEngaged)
		{
			if (objects == null)
			{
				throw new ArgumentNullException(nameof(objects));
			}

			// Accessors are converted to reference objects, and those that convert to null are
			// dropped.
			ReferenceObject[] attachedObjects = objects
				.Select(obj => (ReferenceObject)obj)
				.Where(obj => obj != null)
				.ToArray();

			if (attachedObjects.Length == 0)
			{
				return;
			}

			ActiveActionReferenceObject activeAction = ActiveAction;
			ActiveActionData activeActionData = activeAction.GetData();

			// Example: if the data already holds engaged objects A and B and the call brings A and
			// C with isEngaged true, only C is added.
			Guid[] existingObjectGuids = activeActionData.ObjectsList
				.Where(oi => oi.IsEngaged == isEngaged)
				.Select(obj => obj.ObjectGuid)
				.ToArray();

			ReferenceObject[] objectsToInclude = attachedObjects
				.Where(obj => obj != null && !existingObjectGuids.Contains(obj.Guid))
				.ToArray();

			if (objectsToInclude.Length == 0)
			{
				return;
			}

			activeActionData.AddObjects(objectsToInclude.Select(obj => ObjectInfo.Create(obj, isEngaged)));
			// After the data is saved, the flag is set so a later Merge can pass the objects on to
			// a task.
			activeAction.TrySaveData(activeActionData);

			HasChangedObjects = true;
		}

		internal void DetachObject(ObjectAccessor objectToDetached)
		{
			ActiveActionData activeActionData = ActiveAction.GetData();

			// Only engaged entries with this GUID are removed, and appendant entries for the same
			// object stay; the flag is set even if nothing matched.
			activeActionData.ObjectsList.RemoveByCondition(o => o.IsEngaged && (o.ObjectGuid == objectToDetached.Guid));

			ActiveAction.SaveData(activeActionData);

			HasChangedObjects = true;
		}

		internal void DetachObjects(IEnumerable<ObjectAccessor> objectsToDetached)
		{
			ActiveActionData activeActionData = ActiveAction.GetData();

			foreach (ObjectAccessor obj in objectsToDetached)
			{
				// Each accessor removes its engaged entries, and the data is saved once after the
				// loop.
				activeActionData.ObjectsList.RemoveByCondition(o => o.IsEngaged && (o.ObjectGuid == obj.Guid));
			}

			ActiveAction.SaveData(activeActionData);

			HasChangedObjects = true;
		}

		internal void DetachAppendantObject(ObjectAccessor objectToDetached)
		{
			ActiveActionData activeActionData = ActiveAction.GetData();

			// Only appendant (not engaged) entries with this GUID are removed, and attached
			// entries for the same object stay.
			activeActionData.ObjectsList.RemoveByCondition(o => !o.IsEngaged && (o.ObjectGuid == objectToDetached.Guid));

			ActiveAction.SaveData(activeActionData);

			HasChangedObjects = true;
		}

		internal void DetachAppendantObjects(IEnumerable<ObjectAccessor> objectsToDetached)
		{
			ActiveActionData activeActionData = ActiveAction.GetData();

			foreach (ObjectAccessor obj in objectsToDetached)
			{
				activeActionData.ObjectsList.RemoveByCondition(o => !o.IsEngaged && (o.ObjectGuid == obj.Guid));
			}

			ActiveAction.SaveData(activeActionData);

			HasChangedObjects = true;
		}

		internal virtual void DetachAllObjects()
		{
			ActiveActionReferenceObject activeAction = ActiveAction;

			ActiveActionData activeActionData = activeAction.GetData();
			// Both attached and appendant entries are cleared.
			activeActionData.ObjectsList.Clear();

			activeAction.SaveData(activeActionData);

			HasChangedObjects = true;
		}

		internal virtual Guid GetCurrentTransitionGuid()
		{
			ActiveActionReferenceObject activeAction = ActiveAction;

			if (activeAction == default)
			{
				return Guid.Empty;
			}

			// When the current step is a transition, its GUID is the answer. Otherwise the
			// transition GUID is read from a parameter of the last hierarchy link to a parent
			// process action, giving empty if there is none.
			if (activeAction.ActiveStepType == ActiveActionReferenceObject.StepTypes.Transition)
			{
				return activeAction.StepGuid;
			}

			var parent = ProcessAction?.Parents.GetHierarchyLinks()
				.LastOrDefault();

			return parent?[ProcessActionReferenceObject.ComplexHierarchyLinkParameters.TransitionGuid].GetGuid() ?? Guid.Empty;
		}

		/// <summary>
		/// Only the first attached object is handed to the creator, or null when there are none.
		/// </summary>
		internal T CreateProxyAttachedObject<T>(Func<ReferenceObject, MacroContext, T> creator, MacroContext context)
			=> creator(GetAttachedObjects().FirstOrDefault(), context);

		internal T CreateProxyAttachedObjects<T>(Func<IEnumerable<ReferenceObject>, MacroContext, T> creator, MacroContext context)
			=> creator(GetAttachedObjects(), context);

		internal T CreateProxyAppendantObjects<T>(Func<IEnumerable<ReferenceObject>, MacroContext, T> creator, MacroContext context)
			=> creator(GetAppendantObjects(), context);

		/// <summary>
		/// Without an active action the creator is not called, and default(T) is returned.
		/// </summary>
		internal T CreateProxyActiveAction<T>(Func<ReferenceObject, MacroContext, T> creator, MacroContext context)
			=> ActiveAction != null
				? creator(ActiveAction, context)
				: default;

		internal T CreateProxyLocalVariables<T>(Func<ProcessVariableCollection, EventContext, T> creator, EventContext context)
			=> creator(LocalVariables, context);

		protected override void EndChangeVariablesCore()
		{
			// Only a loaded, changed collection is written into the active action's data, under
			// the same lock as LocalVariables. The cache is then cleared so the next read picks up
			// the saved data.
			if ((_localVariables != null) && (_localVariables.IsChanged || _localVariables.IsChangedValues))
			{
				ActiveActionReferenceObject activeAction = ActiveAction;
				if (activeAction != null)
				{
					lock (ProcessStateLocker.GetLockObject(ProcessGuid, ActiveActionGuid))
					{
						ActiveActionData data = activeAction.GetData();
						data.Variables = _localVariables;

						activeAction.TrySaveData(data);
					}

					// Without an active action this line is never reached, and the changed
					// collection stays cached.
					_localVariables = null;
				}
			}

			base.EndChangeVariablesCore();
		}

		/// <summary>
		/// Очищает кэшированные данные.
		/// </summary>
		/// <param name="unregisterData">Указывает, необходимо ли удалить данные из глобального реестра данных событий.</param>
		protected internal override void ClearDataCache(bool unregisterData)
		{
			// Only cached objects are cleared; the GUIDs survive, so the next property reads
			// reload the objects from them.
			base.ClearDataCache(unregisterData);

			_processAction = null;
			_activeAction = null;
			_localVariables = null;
		}

		/// <summary>
		/// Указывает, загружены ли какие-либо данные в кэш.
		/// </summary>
		/// <returns>Признак загруженности данных в кэш.</returns>
		internal override bool IsDataCached()
			=> base.IsDataCached() ||
			   (_activeAction != null) ||
			   (_processAction != null) ||
			   (_localVariables != null);

		internal bool IsActiveActionLoaded() => _activeAction != null;

		/// <summary>
		/// Only the cache is dropped; the next ActiveAction read loads it again from
		/// ActiveActionGuid.
		/// </summary>
		internal void ReloadActiveAction() => _activeAction = null;

		/// <summary>
		/// Копирует данные из <paramref name="data" />.
		/// </summary>
		/// <param name="data">Данные контекста события для копирования.</param>
		protected override void Copy(EventContextData data)
		{
			// Cached objects and the local variable collection are copied as references, so both
			// contexts share the same instances.
			if (data is ProcessActionContextData processAction)
			{
				_activeActionGuid = processAction._activeActionGuid;
				_activeAction = processAction._activeAction;
				_processActionGuid = processAction._processActionGuid;
				_processAction = processAction._processAction;
				_localVariables = processAction._localVariables;
			}

			base.Copy(data);
		}

		#endregion
	}
}
