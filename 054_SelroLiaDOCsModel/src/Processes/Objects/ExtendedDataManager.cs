/*
 * Keeps a working set of a reference object's extended data (event handlers, variables, dialogs,
 * dialog usage, parameters and variable templates), read from an ExtendedDataProvider, and tracks
 * which parts have changed. Initialize must run first to fill Data, because every collection
 * property builds its cache from Data on first access. Per-object reads and writes go either to
 * the shared caches or, when UseLocalCache allows, to per-object local copies; SaveChanges writes
 * those copies back into the shared caches and CancelChanges discards them. SaveExtendedData
 * builds a new data object from the caches, hands it to the provider and resets the change flags.
 * Subclasses use CanChangeCollections and UseLocalCache to decide whether new collections join the
 * shared lists and whether local copies are used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Processes.Dialogs;
using SelroLia.DOCs.Model.Processes.Events.Handlers;
using SelroLia.DOCs.Model.Processes.Parameters;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Processes.Objects
{
	/// <summary>
	/// Класс, управляющий изменением расширенных данных, кешом, базой данных на сервере.
	/// </summary>
	internal class ExtendedDataManager
	{
		/// <summary>
		/// Never null, because the constructor rejects null; it is passed to the empty variable and
		/// dialog collections created when Data holds none.
		/// </summary>
		public ServerConnection Connection { get; }

		internal bool IsInitialized { get; private set; }

		internal bool IsDisposed { get; private set; }

		/// <summary>
		/// Assigned only by SaveExtendedData with the object it builds; every getter reads the Data
		/// property, not this field.
		/// </summary>
		private BaseExtendedData _data;
		/// <summary>
		/// Версия объекта
		/// </summary>
		public int Version { get; }

		/// <summary>
		/// Дата редактирования объекта или версии
		/// </summary>
		public DateTime EditDate { get; }

		/// <summary>
		/// Each cache stays null until its property first reads Data. CreateExtendedData prefers a
		/// non-null cache over Data, so edits reach the saved result through the caches.
		/// </summary>
		private List<ObjectProcessEventHandlerCollection> _handlersDataCache;
		private ObjectDialogUsingCollection _dialogUsingCache;
		private ProcessVariableCollection _variablesDataCache;
		private DialogDataCollection _dialogDataCache;
		private DialogData _runDialog;
		/// <summary>
		/// Sticky flag: the private setter of HandlerCollectionChanged can only raise it, and only
		/// SaveExtendedData clears it.
		/// </summary>
		private bool _handlerCollectionChanged;

		internal ExtendedDataManager(ServerConnection connection, int version, DateTime editDate)
		{
			Connection = connection ?? throw new ArgumentNullException(nameof(connection));

			Version = version;
			EditDate = editDate;
		}

		internal BaseExtendedData Data { get; set; }

		/// <summary>
		/// Data must already be set by Initialize. When Data holds no variables, a new empty
		/// collection is created and kept as the cache.
		/// </summary>
		internal ProcessVariableCollection Variables => _variablesDataCache ?? (_variablesDataCache = Data.Variables.Variables ?? new ProcessVariableCollection(Connection));

		internal DialogDataCollection Dialogs => _dialogDataCache ?? (_dialogDataCache = Data.DialogsData.Dialogs ?? new DialogDataCollection(Connection));

		/// <summary>
		/// Built once from the variables' form description; SaveExtendedData copies its name and
		/// layout back into Variables.
		/// </summary>
		public DialogData RunDialog => _runDialog ?? (_runDialog = CreateRunDialog());

		public Guid RunDialogGuid
		{
			get => Variables.DialogGuid;
			set => Variables.DialogGuid = value;
		}

		/// <summary>
		/// The dialog gets an empty Guid and takes its name and layout from the current variable
		/// collection.
		/// </summary>
		private DialogData CreateRunDialog()
		{
			var variables = Variables;

			return new DialogData(null, Guid.Empty, variables.FormDescriptionName, null, variables.FormDescription);
		}

		/// <summary>
		/// The handler array from Data is copied into a list so that collections can be added here;
		/// a null array gives an empty list.
		/// </summary>
		private List<ObjectProcessEventHandlerCollection> Handlers => _handlersDataCache ?? (_handlersDataCache = (Data.Events.Data ?? Array.Empty<ObjectProcessEventHandlerCollection>()).ToList());

		private ObjectDialogUsingCollection DialogUsing => _dialogUsingCache ?? (_dialogUsingCache = Data.DialogsData.DialogUsing ?? new ObjectDialogUsingCollection(Dialogs));

		/// <summary>
		/// Same pattern as Handlers: a list copy of Data's parameter array, or an empty list when
		/// the array is null.
		/// </summary>
		private List<ObjectParameterValueCollection> Parameters => _parametersDataCache ?? (_parametersDataCache = (Data.Parameters.Data ?? Array.Empty<ObjectParameterValueCollection>()).ToList());

		internal VariablesTemplateCollection VariableTemplates => Data.VariableTemplates;

		/// <summary>
		/// True if the sticky flag is set or any per-object handler collection reports a change.
		/// </summary>
		internal bool HandlerCollectionChanged
		{
			get
			{
				if (!_handlerCollectionChanged)
					return Handlers.Any(h => h.IsChanged);
				return true;
			}
			// Once the flag is true, assigning false is ignored, so a later false result cannot
			// hide an earlier change.
			private set
			{
				if (!_handlerCollectionChanged)
					_handlerCollectionChanged = value;
			}
		}

		internal bool DialogUsingChanged => DialogUsing.IsChanged;

		/// <summary>
		/// The collection's own flag is checked first, then each element that is a ProcessVariable;
		/// elements of other types are skipped.
		/// </summary>
		internal bool VariableCollectionChanged
		{
			get
			{
				if (!Variables.IsChanged)
					return Variables.OfType<ProcessVariable>().Any(v => v.IsChanged);
				return true;
			}
		}

		internal bool DialogDataCollectionChanged
		{
			get
			{
				if (!Dialogs.IsChanged)
					return Dialogs.Any(d => d.IsChanged);
				return true;
			}
		}

		internal bool VariableTemplatesCollectionChanged => VariableTemplates.IsChanged;

		/// <summary>
		/// Evaluated in this order with short-circuiting, so only the parts before the first true
		/// are read; each read can create that part's cache, and reading RunDialog creates it if
		/// absent.
		/// </summary>
		internal virtual bool IsChanged =>
			HandlerCollectionChanged
			|| VariableCollectionChanged
			|| ParametersCollectionChanged
			|| DialogDataCollectionChanged
			|| DialogUsingChanged
			|| RunDialog.IsChanged
			|| VariableTemplatesCollectionChanged;

		/// <summary>
		/// Local copies of handlers and parameters are keyed by the ReferenceObject itself, while
		/// local dialog usage copies sit in a list and are matched by the object's Guid.
		/// </summary>
		private Dictionary<ReferenceObject, ObjectProcessEventHandlerCollection> _localCache;
		private List<DialogUsingCollection> _dialogUsingLocalCache;
		private List<ObjectParameterValueCollection> _parametersDataCache;
		private Dictionary<ReferenceObject, ObjectParameterValueCollection> _parametersLocalCache;
		private bool _parametersCollectionChanged;

		private Dictionary<ReferenceObject, ObjectProcessEventHandlerCollection> LocalCache
		{
			get => _localCache ?? (_localCache = new Dictionary<ReferenceObject, ObjectProcessEventHandlerCollection>());
			set => _localCache = value;
		}

		private List<DialogUsingCollection> DialogUsingCache => _dialogUsingLocalCache ?? (_dialogUsingLocalCache = new List<DialogUsingCollection>());

		private Dictionary<ReferenceObject, ObjectParameterValueCollection> ParametersLocalCache
		{
			get => _parametersLocalCache ?? (_parametersLocalCache = new Dictionary<ReferenceObject, ObjectParameterValueCollection>());
			set => _parametersLocalCache = value;
		}

		/// <summary>
		/// Same sticky rule as HandlerCollectionChanged; null entries in the parameter list are
		/// skipped.
		/// </summary>
		internal bool ParametersCollectionChanged
		{
			get
			{
				if (!_parametersCollectionChanged)
					return Parameters.Any(p => p != null && p.IsChanged);
				return true;
			}
			private set
			{
				if (!_parametersCollectionChanged)
					_parametersCollectionChanged = value;
			}
		}

		#region Parameters

		/// <summary>
		/// Returns a snapshot array of the values, or null when the object has no value list for
		/// this parameter.
		/// </summary>
		internal ParameterValue[] GetParameterValue(ReferenceObject ro, Guid parameterGuid)
		{
			var collection = GetParameterValueInternal(ro, parameterGuid);
			if (collection == null)
				return null;

			return collection.ToArray();
		}

		internal ParameterValueCollection GetParameterValueInternal(ReferenceObject ro, Guid parameterGuid)
		{
			return GetParameterValues(ro)
				.FirstOrDefault(p => p.Parameter == parameterGuid);
		}

		internal IEnumerable<ObjectParameterValueCollection> GetParameterValues()
		{
			return Parameters.ToArray();
		}

		internal ICollection<ParameterValueCollection> GetParameterValues(ReferenceObject ro)
		{
			return GetParameterValuesInternal(ro);
		}

		internal ObjectParameterValueCollection GetParameterValuesInternal(ReferenceObject ro)
		{
			if (ro == null)
				throw new ArgumentNullException(nameof(ro));

			// UseLocalCache decides whether the object's local copy or the shared collection is
			// returned.
			return GetParameterValues(ro, UseLocalCache(ro));
		}

		/// <summary>
		/// Local path: return the stored copy if there is one, otherwise copy the shared
		/// collection, or make an empty one, and store it. Shared path: return the shared match or
		/// create a new collection.
		/// </summary>
		private ObjectParameterValueCollection GetParameterValues(ReferenceObject ro, bool asLocalCopy)
		{
			if (asLocalCopy)
			{
				if (ParametersLocalCache.TryGetValue(ro, out var collection) && collection != null)
					return collection;
			}

			ObjectParameterValueCollection parameters;

			parameters = Parameters.FirstOrDefault(p => p != null && p.ObjectGuid == ro.Guid);
			if (asLocalCopy)
			{
				parameters = parameters == null ? new ObjectParameterValueCollection(ro) : new ObjectParameterValueCollection(parameters);

				ParametersLocalCache.Add(ro, parameters);
			}
			else
			{
				if (parameters == null)
				{
					// In the base class, where CanChangeCollections returns false, this collection
					// is not added to Parameters, so each call for such an object returns a new
					// empty collection.
					parameters = CreateParametersCollection(ro);
				}
			}

			return parameters;
		}
        private ObjectParameterValueCollection CreateParametersCollection(ReferenceObject @object)
        {
            var parameters = new ObjectParameterValueCollection(@object);

            if (CanChangeCollections(@object))
                Parameters.Add(parameters);

            return parameters;
        }


		/// <summary>
		/// Clears the object's shared collection, refills it with a new ParameterValueCollection
		/// for each local entry, and raises the change flag; a null argument just empties it.
		/// </summary>
		private void UpdateParametersCache(ReferenceObject ro, ObjectParameterValueCollection parameters)
		{
			if (ro == null)
				throw new ArgumentNullException(nameof(ro));

			var collection = GetParameterValues(ro, false);
			collection.Clear();

			if (parameters != null)
			{
				foreach (var parameter in parameters)
					collection.Add(new ParameterValueCollection(parameter));
			}

			ParametersCollectionChanged = true;
		}

		/// <summary>
		/// Works on the local copy or the shared collection, as chosen by UseLocalCache. A value
		/// list is created when the parameter has none yet. For a single-valued parameter
		/// (ToOneValue set, or SupportManyValues off), the old values are cleared, so an existing
		/// [a] becomes [b]. A many-valued parameter with ToOneValue off appends instead, so [a]
		/// becomes [a, b].
		/// </summary>
		internal ParameterValueCollection SetParameterValue(ReferenceObject ro, ProcessParameterInfo parameter, ParameterValue value)
		{
			if (ro == null)
				throw new ArgumentNullException(nameof(ro));

			if (value == null)
				throw new ArgumentNullException(nameof(value));

			if (parameter == null)
				throw new ArgumentNullException(nameof(parameter));

			var collection = GetParameterValuesInternal(ro);
			var collectionValues = collection.FirstOrDefault(p => p.Parameter == parameter.Guid);
			if (collectionValues == null)
			{
				collectionValues = new ParameterValueCollection(ro.Reference.Connection, parameter);

				collection.Add(collectionValues);
			}
			else
			{
				if (parameter.ToOneValue || !parameter.SupportManyValues)
					collectionValues.Clear();
			}

			collectionValues.Add(value);

			return collectionValues;
		}

		/// <summary>
		/// Removes the object's whole value list for the parameter, taking the first list whose
		/// Guid matches.
		/// </summary>
		internal void RemoveParameterValue(ReferenceObject ro, ProcessParameterInfo parameter)
		{
			if (ro == null)
				throw new ArgumentNullException(nameof(ro));

			var collection = GetParameterValues(ro);
			collection.Remove(collection.FirstOrDefault(p => p.Parameter == parameter.Guid));
		}

		#endregion

		/// <summary>
		/// Refills the object's shared handler collection from the local copy through Replace, then
		/// raises the sticky flag.
		/// </summary>
		private void UpdateHandlersCache(ReferenceObject ro, IEnumerable<ProcessEventHandlerCollection> handlers)
		{
			if (ro == null)
				throw new ArgumentNullException(nameof(ro));

			var collection = GetHandlersAsCollection(ro, false);
			collection.Clear();

			if (handlers != null)
			{
				foreach (var handler in handlers)
					collection.Replace(handler);
			}

			HandlerCollectionChanged = true;
		}

		/// <summary>
		/// Replaces the object's shared dialog usage with clones of the local entries; no flag is
		/// set here, so DialogUsingChanged depends on the collection's own IsChanged.
		/// </summary>
		private void UpdateDialogUsing(ReferenceObject ro, DialogUsingCollection dialogUsing)
		{
			if (ro == null)
				throw new ArgumentNullException(nameof(ro));

			var collection = GetDialogUsingCollection(ro, false);
			collection.Clear();

			if (dialogUsing != null)
			{
				foreach (var dialog in dialogUsing)
					collection.Add(dialog.Clone());
			}
		}

		/// <summary>
		/// Follows the same local-or-shared rules as the parameter lookup, but the shared list is
		/// searched by the ReferenceObject's Guid.
		/// </summary>
		private ObjectProcessEventHandlerCollection GetHandlersAsCollection(ReferenceObject @object, bool asLocalCopy)
		{
			if (asLocalCopy)
			{
				if (LocalCache.TryGetValue(@object, out var collection))
					return collection;
			}

			var objectGuid = @object.Guid;

			ObjectProcessEventHandlerCollection handlers = Handlers.FirstOrDefault(h => h.ReferenceObject.Guid == objectGuid);

			if (asLocalCopy)
			{
				handlers = handlers == null ? new ObjectProcessEventHandlerCollection(@object) : new ObjectProcessEventHandlerCollection(handlers);
				LocalCache.Add(@object, handlers);
			}
			else
			{
				if (handlers == null)
				{
					handlers = new ObjectProcessEventHandlerCollection(@object);
					if (CanChangeCollections(@object))
						Handlers.Add(handlers);
				}
			}

			return handlers;
		}

		private DialogUsingCollection GetDialogUsingCollection(ReferenceObject @object, bool asLocalCopy)
		{
			// The local list is searched on every call, but a hit is returned only when a local
			// copy is requested.
			var cached = DialogUsingCache.FirstOrDefault(d => d.Guid == @object.Guid);
			if (cached != null && asLocalCopy)
				return cached;

			var dialogUsing = DialogUsing[@object.Guid];

			if (asLocalCopy)
			{
				dialogUsing = dialogUsing == null ? new DialogUsingCollection(@object, Dialogs) : new DialogUsingCollection(dialogUsing);
				DialogUsingCache.Add(dialogUsing);
			}
			else
			{
				if (dialogUsing == null)
				{
					dialogUsing = new DialogUsingCollection(@object, Dialogs);
					if (CanChangeCollections(@object))
						DialogUsing.Add(dialogUsing);
				}
			}

			return dialogUsing;
		}

		/// <summary>
		/// Cached collections take priority over Data, and the handler and parameter lists are
		/// turned back into arrays. Variable templates always come from Data. TaskSendMode is
		/// carried over only when both the old and the new objects are ProcessExtendedData.
		/// </summary>
		internal BaseExtendedData CreateExtendedData(ExtendedDataProvider provider)
		{
			if (provider == null)
				throw new ArgumentNullException(nameof(provider));

			var handlers = _handlersDataCache != null ? _handlersDataCache.ToArray() : Data.Events.Data;
			var variables = _variablesDataCache ?? Data.Variables.Variables;
			var dialogs = _dialogDataCache ?? Data.DialogsData.Dialogs;
			var parameters = _parametersDataCache != null ? _parametersDataCache.ToArray() : Data.Parameters.Data;
			var dialogUsing = _dialogUsingCache ?? Data.DialogsData.DialogUsing;
			var variableTemplates = Data.VariableTemplates;

			var result = provider.CreateExtendedData();
			if (result is ProcessExtendedData extendedData && Data is ProcessExtendedData variableData)
				extendedData.TaskSendMode = variableData.TaskSendMode;

			result.Events.Data = handlers;
			result.Variables.Variables = variables;
			result.DialogsData.Dialogs = dialogs;
			result.DialogsData.DialogUsing = dialogUsing;
			result.Parameters.Data = parameters;
			result.VariableTemplates = variableTemplates;

			return result;
		}

		/// <summary>
		/// The run dialog's name and layout are written into Variables before the provider gets the
		/// data. Change flags are reset only after SetExtendedData returns, so if the provider
		/// throws, the changes still show as pending.
		/// </summary>
		internal void SaveExtendedData(ExtendedDataProvider provider)
		{
			_data = CreateExtendedData(provider);

			var dialogData = RunDialog;
			Variables.FormDescriptionName = dialogData.Name;
			Variables.FormDescription = dialogData.LayoutXml;

			provider.SetExtendedData(_data);

			// These resets read each property, which creates any cache not yet built.
			Variables.SetChanged(false);
			Dialogs.SetChanged(false);
			DialogUsing.SetChanged(false);
			RunDialog.SetChanged(false);

			foreach (var h in Handlers)
				h.SetChanged(false);
			_handlerCollectionChanged = false;

			foreach (var p in Parameters.Where(p => p != null))
				p.SetChanged(false);
			_parametersCollectionChanged = false;

			Data.VariableTemplates.SetChanged(false);
		}

		/// <summary>
		/// With the default false, collections created for objects that have no stored entry are
		/// returned without being added to the shared lists.
		/// </summary>
		protected virtual bool CanChangeCollections(ReferenceObject @object) => false;

		/// <summary>
		/// With the default false, every per-object read and write goes straight to the shared
		/// caches.
		/// </summary>
		protected virtual bool UseLocalCache(ReferenceObject @object) => false;

		#region Handlers

		internal IEnumerable<ProcessEventHandlerCollection> GetHandlers(ReferenceObject ro)
		{
			if (ro == null)
				throw new ArgumentNullException(nameof(ro));

			var result = new List<ProcessEventHandlerCollection>();
			// Null handler entries are dropped, and the caller gets an array snapshot, not the
			// live collection.
			result.AddRange(GetHandlersAsCollection(ro, UseLocalCache(ro)).Where(h => h != null));

			return result.ToArray();
		}

		internal DialogUsingCollection GetDialogs(ReferenceObject ro)
		{
			if (ro == null)
				throw new ArgumentNullException(nameof(ro));

			return GetDialogUsingCollection(ro, UseLocalCache(ro));
		}

		internal IEnumerable<ObjectProcessEventHandlerCollection> GetHandlers()
		{
			return Handlers.ToArray();
		}

		internal ProcessEventHandlerCollection GetHandlers(ReferenceObject ro, Events.ProcessEvent processEvent)
		{
			if (processEvent == null)
				throw new ArgumentNullException(nameof(processEvent));

			// Returns null when the object has no handlers for this event.
			return GetHandlers(ro).FirstOrDefault(h => h.Event == processEvent);
		}

		#endregion

		/// <summary>
		/// True when any of the object's local copies (handlers, parameters or dialog usage)
		/// reports a change; an object with no local copies gives false.
		/// </summary>
		internal virtual bool IsChangedFor(ReferenceObject @object)
		{
			if (!LocalCache.ContainsKey(@object) || !LocalCache[@object].IsChanged)
			{
				if (!ParametersLocalCache.ContainsKey(@object) || !ParametersLocalCache[@object].IsChanged)
					return DialogUsingCache.Any(d => d.Guid == @object.Guid) && DialogUsingCache.First(d => d.Guid == @object.Guid).IsChanged;
			}

			return true;
		}

		/// <summary>
		/// Pushes each existing local copy into the shared caches. The copies stay in the local
		/// caches, so later reads still return them until CancelChanges or ClearLocalCache runs.
		/// </summary>
		internal void SaveChanges(ReferenceObject ro)
		{
			if (ro == null)
				throw new ArgumentNullException(nameof(ro));

			if (LocalCache.TryGetValue(ro, out var collectionH))
				UpdateHandlersCache(ro, collectionH);

			if (ParametersLocalCache.TryGetValue(ro, out var collectionP))
				UpdateParametersCache(ro, collectionP);

			var collection = DialogUsingCache.FirstOrDefault(d => d.Guid == ro.Guid);
			if (collection != null)
				UpdateDialogUsing(ro, collection);
		}

		/// <summary>
		/// Drops the object's local copies, so the next read makes a new copy from the shared data.
		/// </summary>
		internal void CancelChanges(ReferenceObject ro)
		{
			if (ro == null)
				throw new ArgumentNullException(nameof(ro));

			LocalCache.Remove(ro);
			ParametersLocalCache.Remove(ro);
			var collection = DialogUsingCache.FirstOrDefault(d => d.Guid == ro.Guid);
			if (collection != null)
				DialogUsingCache.Remove(collection);
		}

		/// <summary>
		/// Runs at most once: IsDisposed is set in finally, so even a throwing Disposing is not
		/// repeated.
		/// </summary>
		internal void Dispose()
		{
			if (IsDisposed)
				return;

			try
			{
				Disposing();
			}
			finally
			{
				IsDisposed = true;
			}
		}

		protected virtual void Disposing()
		{
			// Reading Variables here needs Data to be set.
			Variables.SetIsNotActual();
			ClearLocalCache();
		}

		/// <summary>
		/// Only the first successful call loads Data. If the provider returns null, an exception is
		/// thrown and IsInitialized stays false, so a later call can try again.
		/// </summary>
		internal void Initialize(ExtendedDataProvider provider)
		{
			if (IsInitialized)
				return;

			if (provider == null)
				throw new ArgumentNullException(nameof(provider));

			Data = provider.GetExtendedData() ?? throw new InvalidOperationException(nameof(Data));

			IsInitialized = true;
		}

		internal void ClearLocalCache()
		{
			LocalCache.Clear();
			ParametersLocalCache.Clear();
			DialogUsingCache.Clear();
		}

		/// <summary>
		/// Removes the dialog, then every usage entry with its Guid from the shared and local usage
		/// collections, going over array snapshots because the collections change during the loop.
		/// A usage collection is dropped only if this removal emptied it; collections that were
		/// already empty stay.
		/// </summary>
		internal void RemoveDialog(DialogData dialog)
		{
			Dialogs.Remove(dialog);
			foreach (var ch in DialogUsing.ToArray())
			{
				var first = false;
				foreach (var j in ch.Where(d => d.Guid == dialog.Guid).ToArray())
				{
					ch.Remove(j);

					if (!first)
						first = true;
				}
				if (first && ch.Count == 0)
					DialogUsing.Remove(ch);
			}

			foreach (var ch in DialogUsingCache.ToArray())
			{
				var first = false;
				foreach (var j in ch.Where(d => d.Guid == dialog.Guid).ToArray())
				{
					ch.Remove(j);

					if (!first)
						first = true;
				}
				if (first && ch.Count == 0)
					DialogUsingCache.Remove(ch);
			}

			// A run-dialog reference to the removed dialog is reset to the empty Guid.
			if (RunDialogGuid == dialog.Guid)
				RunDialogGuid = default;
		}

		internal void RemoveVariable(ProcessVariable variable)
		{
			Variables.Remove(variable);

			var name = variable.Name;
			// The results go through the sticky setters, so a false result cannot clear an earlier
			// change.
			HandlerCollectionChanged = VariableHelper.Remove(Handlers, name, h => Handlers.Remove(h));

			VariableHelper.Remove(LocalCache, name);
			ParametersCollectionChanged = VariableHelper.Remove(Parameters, name, h => Parameters.Remove(h));
			VariableHelper.Remove(ParametersLocalCache, name);
		}

		/// <summary>
		/// Renames references from oldName to the variable's current name in the shared
		/// collections, the local copies and the templates; no change flag is set here.
		/// </summary>
		internal void ReplaceVariableEntries(ProcessVariable variable, string oldName)
		{
			var name = variable.Name;

			VariableHelper.Replace(Dialogs, name, oldName);
			VariableHelper.Replace(DialogUsing, name, oldName);
			VariableHelper.Replace(DialogUsingCache, name, oldName);
			VariableHelper.Replace(Variables, name, oldName);
			VariableHelper.Replace(Handlers, name, oldName);
			VariableHelper.Replace(LocalCache.Select(h => h.Value), name, oldName);

			VariableHelper.Replace(Parameters, name, oldName);
			VariableHelper.Replace(ParametersLocalCache.Select(p => p.Value), name, oldName);
			VariableHelper.Replace(VariableTemplates, name, oldName);
		}

		/// <summary>
		/// The map keys are Guids of source objects and the values are their target objects.
		/// Handler collections are copied to a target only if at least one entry is kept. Parameter
		/// values are copied through SetParameterValue, so UseLocalCache decides where they land.
		/// Dialog usage is cloned for each mapped object, even when the source collection is empty.
		/// </summary>
		internal void CopyData(Dictionary<Guid, ReferenceObject> map)
		{
			var existEntities = map.Keys.ToArray();
			var handlerCollections = Handlers
				.Where(h => h != null && existEntities.Contains(h.ReferenceObject.Guid)).ToArray();

			foreach (var ch in handlerCollections)
			{
				var newC = new ObjectProcessEventHandlerCollection(map[ch.ReferenceObject.Guid]);
				foreach (var j in ch)
				{
					newC.TryReplace(new ProcessEventHandlerCollection(j));
				}

				if (newC.Count > 0)
				{
					Handlers.Add(newC);
					HandlerCollectionChanged = true;
				}
			}

			var parametersCollection = Parameters.Where(p => p != null && existEntities.Contains(p.ObjectGuid)).ToArray();
			foreach (var e in parametersCollection)
			{
				var @object = map[e.ObjectGuid];

				var collection = new ObjectParameterValueCollection(@object);

				foreach (var coll in e)
				{
					foreach (var o in coll)
					{
						// The target parameter definition must match the source's
						// SupportManyValues; if none matches, para is null and SetParameterValue
						// throws ArgumentNullException.
						var para = ParametersProvider.GetParameter(@object, coll.Parameter).
							FirstOrDefault(p => p.SupportManyValues == coll.SupportManyValues);

						SetParameterValue(@object, para, o.Copy());
					}
				}
			}

			foreach (var ch in DialogUsing.Where(o => existEntities.Contains(o.Guid)).ToArray())
			{
				var newC = new DialogUsingCollection(map[ch.Guid], Dialogs);
				foreach (var o in ch)
				{
					newC.Add(o.Clone());
				}

				DialogUsing.Add(newC);
			}
		}
	}
}
