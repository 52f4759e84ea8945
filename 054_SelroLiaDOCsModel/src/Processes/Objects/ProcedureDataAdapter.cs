/*
 * Loads on first use and then holds a procedure's variables, dialogs, variable templates, and the
 * event handlers, dialog usings and parameter values attached to its objects. Each part is read
 * either from legacy extended data, when the base class supplies it, or from the XML text fields
 * of the procedure and its states. Event-handler data lives in one container for objects outside
 * any state and one container per state, chosen by walking an object's master chain. While an
 * object's state or branch is being changed, callers get detached copies kept in local caches
 * keyed by object Guid. ApplyChanges(ro) writes those copies back into the shared containers, and
 * CancelChanges drops them.
 */
namespace SelroLia.DOCs.Model.Processes.Objects
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using SelroLia.DOCs.Model.Processes.Dialogs;
	using SelroLia.DOCs.Model.Processes.Events;
	using SelroLia.DOCs.Model.Processes.Events.Handlers;
	using SelroLia.DOCs.Model.Processes.Parameters;
	using SelroLia.DOCs.Model.Processes.Variables;
	using SelroLia.DOCs.Model.References;
	using SelroLia.DOCs.Model.References.Procedures;

	internal sealed class ProcedureDataAdapter : BaseDataAdapter, IProcedureExtendedDataAdapter
	{
		/// <summary>
		/// Each of these is null until its Get*Data method first loads it. CancelChanges sets them
		/// back to null so the next access reads the source again.
		/// </summary>
		private ProcedureVariablesData _variablesData;
		private ProcedureEventHandlersData _eventHandlersData;
		private ProcedureDialogsData _dialogsData;
		private ProcedureVariableTemplatesData _variableTemplatesData;

		/// <summary>
		/// Holds the per-state event-handler containers, keyed by state Guid. Objects that belong
		/// to no state use _eventHandlersData instead.
		/// </summary>
		private readonly Dictionary<Guid, ProcedureEventHandlersData> _eventHandlersDataInStates = new Dictionary<Guid, ProcedureEventHandlersData>(8);
		/// <summary>
		/// These three caches hold detached copies keyed by the Guid of the object they describe.
		/// They are filled only for objects where UseLocalCache returns true, and are merged into
		/// shared data by ApplyChanges(ro).
		/// </summary>
		private readonly Dictionary<Guid, DialogUsingCollection> _dialogUsingLocalCache = new Dictionary<Guid, DialogUsingCollection>();
		private readonly Dictionary<Guid, ObjectProcessEventHandlerCollection> _eventHandlersLocalCache = new Dictionary<Guid, ObjectProcessEventHandlerCollection>();
		private readonly Dictionary<Guid, ObjectParameterValueCollection> _parametersLocalCache = new Dictionary<Guid, ObjectParameterValueCollection>();

		/// <summary>
		/// These are sticky change flags. Their property setters can only raise them, and nothing
		/// in this class lowers them again, CancelChanges included.
		/// </summary>
		private bool _handlerCollectionChanged;
		private bool _parametersCollectionChanged;

		public ProcedureDataAdapter(ProcedureReferenceObject procedure) : base(procedure)
		{
		}

		protected override string LegacyDataTag
		{
			get
			{
				return "<ProcedureExtendedData>";
			}
		}

		/// <summary>
		/// Applying the whole adapter does nothing here. Per-object local copies are merged by the
		/// overload that takes an object.
		/// </summary>
		public override void ApplyChanges()
		{
		}

		/// <summary>
		/// Writes back only the caches that hold an entry for this object. The local copies stay in
		/// their caches afterwards, so later edits to them keep affecting GetIsModified until
		/// CancelChanges(ro) removes them.
		/// </summary>
		public override void ApplyChanges(ReferenceObject ro)
		{
			if (ro == null)
			{
				throw new ArgumentNullException("ro");
			}

			var guid = ro.Guid;

			if (_dialogUsingLocalCache.TryGetValue(guid, out var dialogUsing))
			{
				UpdateDialogUsing(ro, dialogUsing);
			}

			if (_eventHandlersLocalCache.TryGetValue(guid, out var handler))
			{
				UpdateEventHandlers(ro, handler);
			}

			if (_parametersLocalCache.TryGetValue(guid, out var parameters))
			{
				UpdateParameters(ro, parameters);
			}
		}

		/// <summary>
		/// Discards every loaded part and every local copy, so later reads rebuild from the
		/// procedure or from legacy data. Edits made directly to shared collections are lost with
		/// them.
		/// </summary>
		public override void CancelChanges()
		{
			_variablesData = null;
			_eventHandlersData = null;
			_dialogsData = null;
			_variableTemplatesData = null;
			_eventHandlersDataInStates.Clear();

			_dialogUsingLocalCache.Clear();
			_eventHandlersLocalCache.Clear();
			_parametersLocalCache.Clear();
		}

		/// <summary>
		/// Drops only this object's local copies. Anything already written to shared data by
		/// ApplyChanges(ro) is kept.
		/// </summary>
		public override void CancelChanges(ReferenceObject ro)
		{
			if (ro == null)
			{
				throw new ArgumentNullException("ro");
			}

			var guid = ro.Guid;

			_dialogUsingLocalCache.Remove(guid);
			_eventHandlersLocalCache.Remove(guid);
			_parametersLocalCache.Remove(guid);
		}

		protected override ExtendedDataAdapter CreateLegacyDataAdapter()
		{
			return new ProcedureExtendedDataAdapter(Procedure);
		}

		/// <summary>
		/// Reading RunDialog calls GetDialogsData, so this check loads the dialog data if it was
		/// not loaded yet. The other parts report false when they are not loaded.
		/// </summary>
		public override bool IsModified
		{
			get
			{
				return HandlerCollectionChanged
					|| VariableCollectionChanged
					|| ParametersCollectionChanged
					|| DialogDataCollectionChanged
					|| DialogUsingChanged
					|| RunDialog.IsChanged
					|| VariableTemplatesCollectionChanged;
			}
		}

		/// <summary>
		/// Looks only at this object's local copies. An object edited through the shared
		/// collections, or one with no local copy, reports false here.
		/// </summary>
		public bool GetIsModified(ReferenceObject ro)
		{
			if (ro == null)
			{
				throw new ArgumentNullException("ro");
			}

			Guid guid = ro.Guid;

			return _eventHandlersLocalCache.TryGetValue(guid, out var handlers) && handlers.IsChanged
				|| _parametersLocalCache.TryGetValue(guid, out var parameters) && parameters.IsChanged
				|| _dialogUsingLocalCache.TryGetValue(guid, out var dialogUsing) && dialogUsing.IsChanged;
		}

		/// <summary>
		/// The getter checks only containers that are already loaded, so it never forces
		/// event-handler data to be read. Local copies in _eventHandlersLocalCache are not
		/// included.
		/// </summary>
		private bool HandlerCollectionChanged
		{
			get
			{
				if (_handlerCollectionChanged)
				{
					return true;
				}

				var eventHandlersData = GetExistingEventHandlersData();

				if (eventHandlersData != null)
				{
					// Flattens every object's handler collection from the procedure-level
					// container and each loaded state container, and reports true if any of them
					// is marked changed.
					return eventHandlersData.SelectMany((ProcedureEventHandlersData h) => h.EventHandlers.Values).Any((ObjectProcessEventHandlerCollection h) => h.IsChanged);
				}

				return false;
			}
			set
			{
				if (!_handlerCollectionChanged)
				{
					_handlerCollectionChanged = value;
				}
			}
		}

		private bool ParametersCollectionChanged
		{
			get
			{
				if (_parametersCollectionChanged)
				{
					return true;
				}

				var eventHandlersData = GetExistingEventHandlersData();

				if (eventHandlersData != null)
				{
					return eventHandlersData.SelectMany((ProcedureEventHandlersData h) => h.ParameterHandlers.Values).Any((ObjectParameterValueCollection p) => p.IsChanged);
				}

				return false;
			}
			set
			{
				if (!_parametersCollectionChanged)
				{
					_parametersCollectionChanged = value;
				}
			}
		}

		/// <summary>
		/// Only local dialog-using copies are counted here. Shared dialog-using collections are not
		/// inspected by IsModified.
		/// </summary>
		private bool DialogUsingChanged
		{
			get
			{
				return _dialogUsingLocalCache.Count > 0 && _dialogUsingLocalCache.Values.Any((DialogUsingCollection d) => d.IsChanged);
			}
		}

		private bool VariableCollectionChanged
		{
			get
			{
				// An unloaded variables part, or one whose collection is null, counts as
				// unchanged.
				ProcessVariableCollection variables = _variablesData?.Variables;

				if (variables != null)
				{
					// The collection's own flag covers additions and removals. The per-item check
					// covers edits to existing variables.
					return variables.IsChanged || variables.Count > 0 && variables.OfType<ProcessVariable>().Any((ProcessVariable v) => v.IsChanged);
				}

				return false;
			}
		}

		private bool DialogDataCollectionChanged
		{
			get
			{
				var dialogs = _dialogsData?.Dialogs;

				if (dialogs != null)
				{
					return dialogs.IsChanged || dialogs.OfType<DialogData>().Any((DialogData d) => d.IsChanged);
				}

				return false;
			}
		}

		private bool VariableTemplatesCollectionChanged
		{
			get
			{
				// When the templates part is not loaded, this yields false without loading it.
				return _variableTemplatesData?.VariableTemplates.IsChanged ?? false;
			}
		}

		public override ProcessVariableCollection Variables
		{
			get
			{
				return GetVariablesData().Variables;
			}
		}

		/// <summary>
		/// Call this after the variable has been renamed, because its current Name is used as the
		/// new name. Every text that refers to oldName is rewritten to the new name: dialogs, the
		/// run dialog layout, dialog usings, variables, handlers, parameter values and templates.
		/// Both shared data and local copies are updated. This loads the event-handler data of the
		/// procedure and of every state.
		/// </summary>
		public void ReplaceVariableEntries(ProcessVariable variable, string oldName)
		{
			if (variable == null)
			{
				throw new ArgumentNullException("variable");
			}

			string newName = variable.Name;

			ProcedureDialogsData dialogsData = GetDialogsData();
			// GetEventHandlersData() builds a new dictionary on each call. It is taken once here
			// and reused by the deferred SelectMany queries below.
			Dictionary<ReferenceObject, ProcedureEventHandlersData>.ValueCollection dataCollection = GetEventHandlersData().Values;
			ProcedureVariableTemplatesData variablesData = GetVariableTemplatesData();

			VariableHelper.Replace(dialogsData.Dialogs, newName, oldName);
			VariableHelper.Replace(dialogsData.RunDialog?.LayoutXml, newName, oldName);
			VariableHelper.Replace(dataCollection.SelectMany((ProcedureEventHandlersData d) => d.DialogUsing), newName, oldName);
			VariableHelper.Replace(_dialogUsingLocalCache.Values, newName, oldName);
			VariableHelper.Replace(Variables, newName, oldName);
			VariableHelper.Replace(dataCollection.SelectMany((ProcedureEventHandlersData d) => d.EventHandlers.Values), newName, oldName);
			VariableHelper.Replace(_eventHandlersLocalCache.Values, newName, oldName);
			VariableHelper.Replace(dataCollection.SelectMany((ProcedureEventHandlersData d) => d.ParameterHandlers.Values), newName, oldName);
			VariableHelper.Replace(_parametersLocalCache.Values, newName, oldName);
			VariableHelper.Replace(variablesData.VariableTemplates, newName, oldName);
		}

		/// <summary>
		/// Removes the variable from the procedure, then strips the handlers and parameter values
		/// that refer to its name, in every state container and in the local caches. The callbacks
		/// delete a whole object's collection from its container dictionary, keyed by that object's
		/// Guid.
		/// </summary>
		public void RemoveVariable(ProcessVariable variable)
		{
			if (variable == null)
			{
				throw new ArgumentNullException("variable");
			}

			Variables.Remove(variable);

			var name = variable.Name;

			foreach (Dictionary<Guid, ObjectProcessEventHandlerCollection> handlers in GetEventHandlersData().Values.Select((ProcedureEventHandlersData d) => d.EventHandlers))
			{
				// Because the setter is sticky, assigning each container's result in turn cannot
				// lose a hit. For example, if the first container returns true and the second
				// returns false, the flag stays true.
				HandlerCollectionChanged = VariableHelper.Remove(handlers.Values, name, delegate(ObjectProcessEventHandlerCollection h)
				{
					handlers.Remove(h.ReferenceObject.Guid);
				});
			}
			VariableHelper.Remove(_eventHandlersLocalCache, name);

			foreach (Dictionary<Guid, ObjectParameterValueCollection> handlers in GetEventHandlersData().Values.Select((ProcedureEventHandlersData d) => d.ParameterHandlers))
			{
				ParametersCollectionChanged = VariableHelper.Remove(handlers.Values, name, delegate(ObjectParameterValueCollection h)
				{
					handlers.Remove(h.ObjectGuid);
				});
			}
			VariableHelper.Remove(_parametersLocalCache, name);
		}

		/// <summary>
		/// Builds the variables part on first use. It is read from the procedure's VariablesData
		/// XML when there is no legacy data, and taken from the legacy data's variables otherwise.
		/// </summary>
		private ProcedureVariablesData GetVariablesData()
		{
			if (_variablesData == null)
			{
				_variablesData = new ProcedureVariablesData(Connection);

				var legacyData = GetLegacyData<ProcedureExtendedData>();
				if (legacyData == null)
				{
					DataAdapterXmlHelper.Read(Procedure.VariablesData, _variablesData);
				}
				else
				{
					_variablesData.Variables = legacyData.Variables?.Variables;
				}
			}

			return _variablesData;
		}

		public DialogData RunDialog
		{
			get
			{
				return GetDialogsData().RunDialog;
			}
		}

		/// <summary>
		/// The run dialog is reached through RunDialog instead. Both accessors of this property
		/// throw.
		/// </summary>
		public Guid RunDialogGuid
		{
			get
			{
				throw new NotSupportedException();
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public DialogDataCollection Dialogs
		{
			get
			{
				return GetDialogsData().Dialogs;
			}
		}

		/// <summary>
		/// Returns a local copy when the object's state or branch is being changed, and the shared
		/// collection otherwise.
		/// </summary>
		public DialogUsingCollection GetDialogs(ReferenceObject ro)
		{
			return GetDialogs(ro, UseLocalCache(ro));
		}

		/// <summary>
		/// Removes the dialog definition, then every using entry whose Guid matches it, in all
		/// state containers and in the local caches. A using collection is dropped only when this
		/// call emptied it; collections that were already empty are left in place. ToArray
		/// snapshots make removal during the loops possible.
		/// </summary>
		public void RemoveDialog(DialogData dialog)
		{
			GetDialogsData().Dialogs.Remove(dialog);

			foreach (ObjectDialogUsingCollection objectDialogUsing in GetDialogUsing())
			{
				foreach (DialogUsingCollection usingCollection in objectDialogUsing.ToArray())
				{
					bool changed = false;

					foreach (BaseDialogUsing d in usingCollection.Where(delegate(BaseDialogUsing o)
					{
						return o.Guid == dialog.Guid;
					}).ToArray())
					{
						usingCollection.Remove(d);
						changed = true;
					}

					if (changed && usingCollection.Count == 0)
					{
						objectDialogUsing.Remove(usingCollection);
					}
				}
			}

			foreach (KeyValuePair<Guid, DialogUsingCollection> guidDialogUsing in _dialogUsingLocalCache.ToArray())
			{
				bool changed = false;

				foreach (BaseDialogUsing d in guidDialogUsing.Value.Where(delegate(BaseDialogUsing d)
				{
					return d.Guid == dialog.Guid;
				}).ToArray())
				{
					guidDialogUsing.Value.Remove(d);
					changed = true;
				}

				if (changed && guidDialogUsing.Value.Count == 0)
				{
					_dialogUsingLocalCache.Remove(guidDialogUsing.Key);
				}
			}
		}

		/// <summary>
		/// On the local path, this returns the cached copy, or caches a copy of the shared
		/// collection (or a new empty one). On the shared path, a missing collection is created
		/// empty. That new collection is registered in its container only when the procedure is
		/// being changed; otherwise it is handed back unattached, and edits to it are not kept.
		/// </summary>
		private DialogUsingCollection GetDialogs(ReferenceObject ro, bool asLocalCopy)
		{
			if (ro == null)
			{
				throw new ArgumentNullException("ro");
			}

			var guid = ro.Guid;

			if (asLocalCopy && _dialogUsingLocalCache.TryGetValue(guid, out var dialogUsing))
			{
				return dialogUsing;
			}

			dialogUsing = GetDialogUsing(ro);
			if (asLocalCopy)
			{
				// A copy is made, not the shared instance, so edits stay local until
				// ApplyChanges(ro) clones them back.
				dialogUsing = dialogUsing == null ? new DialogUsingCollection(ro, Dialogs) : new DialogUsingCollection(dialogUsing);
				_dialogUsingLocalCache.Add(ro.Guid, dialogUsing);
			}
			else if (dialogUsing == null)
			{
				dialogUsing = new DialogUsingCollection(ro, Dialogs);
				if (CanChangeCollections(ro))
				{
					AddDialogUsing(ro, dialogUsing);
				}
			}

			return dialogUsing;
		}

		/// <summary>
		/// Builds the dialogs part on first use. With legacy data, the run dialog is created from
		/// the form description of the legacy variables, which is null when those variables are
		/// missing.
		/// </summary>
		private ProcedureDialogsData GetDialogsData()
		{
			if (_dialogsData == null)
			{
				_dialogsData = new ProcedureDialogsData();

				var legacyData = GetLegacyData<ProcedureExtendedData>();
				if (legacyData == null)
				{
					DataAdapterXmlHelper.Read(Procedure.DialogsData, _dialogsData);
				}
				else
				{
					_dialogsData.Dialogs = legacyData.DialogsData?.Dialogs;
					string formDescription = legacyData.Variables?.Variables.FormDescription;
					_dialogsData.RunDialog = new DialogData(null, formDescription);
				}
			}

			return _dialogsData;
		}

		private DialogUsingCollection GetDialogUsing(ReferenceObject ro)
		{
			return GetEventHandlersData(ro)?.DialogUsing[ro.Guid];
		}

		/// <summary>
		/// Returns one using collection per container: the procedure-level container first, then
		/// each state in ProcedureStates order.
		/// </summary>
		private ObjectDialogUsingCollection[] GetDialogUsing()
		{
			return GetEventHandlersData().Select((KeyValuePair<ReferenceObject, ProcedureEventHandlersData> d) => d.Value.DialogUsing).ToArray();
		}

		private void AddDialogUsing(ReferenceObject ro, DialogUsingCollection value)
		{
			GetEventHandlersData(ro).DialogUsing.Add(value);
		}

		/// <summary>
		/// Empties the shared collection and refills it with clones, so the local copy and shared
		/// data share no items afterwards. GetDialogs(ro, false) may first create and register the
		/// shared collection.
		/// </summary>
		private void UpdateDialogUsing(ReferenceObject ro, DialogUsingCollection dialogUsing)
		{
			DialogUsingCollection localDialogUsing = GetDialogs(ro, false);
			localDialogUsing.Clear();

			if (dialogUsing != null)
			{
				foreach (BaseDialogUsing item in dialogUsing)
				{
					localDialogUsing.Add(item.Clone());
				}
			}
		}

		public IEnumerable<ProcessEventHandlerCollection> GetHandlers(ReferenceObject ro)
		{
			return GetHandlers(ro, UseLocalCache(ro));
		}

		/// <summary>
		/// The event is compared with ==. The method returns null when the object has no handlers
		/// for that event.
		/// </summary>
		public ProcessEventHandlerCollection GetHandlers(ReferenceObject ro, ProcessEvent processEvent)
		{
			if (processEvent == null)
			{
				throw new ArgumentNullException("processEvent");
			}

			return GetHandlers(ro).FirstOrDefault(delegate(ProcessEventHandlerCollection h)
			{
				return h.Event == processEvent;
			});
		}

		/// <summary>
		/// Returns a snapshot array of the values, or null when the object has no values for that
		/// parameter.
		/// </summary>
		public ParameterValue[] GetParameterValue(ReferenceObject ro, Guid parameterGuid)
		{
			var value = GetParameterValueInternal(ro, parameterGuid);

			return value?.ToArray();
		}

		public ParameterValueCollection GetParameterValueInternal(ReferenceObject ro, Guid parameterGuid)
		{
			return GetParameterValues(ro).FirstOrDefault(delegate(ParameterValueCollection col)
			{
				return col.Parameter == parameterGuid;
			});
		}

		public ICollection<ParameterValueCollection> GetParameterValues(ReferenceObject ro)
		{
			return GetParameterValuesInternal(ro);
		}

		/// <summary>
		/// Gathers every object's parameter collection from the procedure and from every state,
		/// loading all containers. Local copies are not included.
		/// </summary>
		public ObjectParameterValueCollection[] GetParameters()
		{
			return GetEventHandlersData().SelectMany((KeyValuePair<ReferenceObject, ProcedureEventHandlersData> d) => d.Value.ParameterHandlers.Values).ToArray();
		}

		/// <summary>
		/// Finds the object's value collection for this parameter, creating and adding it when
		/// absent. A single-valued parameter (ToOneValue, or not SupportManyValues) is cleared
		/// before the add, so it keeps only the latest value. For example, with values A and B
		/// already present, setting C leaves A, B, C on a many-valued parameter, and only C when
		/// ToOneValue is true.
		/// </summary>
		public ParameterValueCollection SetParameterValue(ReferenceObject ro, ProcessParameterInfo parameter, ParameterValue value)
		{
			if (ro == null)
			{
				throw new ArgumentNullException("ro");
			}

			if (parameter == null)
			{
				throw new ArgumentNullException("parameter");
			}

			if (value == null)
			{
				throw new ArgumentNullException("value");
			}

			var parameterValueCollection = GetParameterValuesInternal(ro);
			var parameterValues = parameterValueCollection.FirstOrDefault(delegate(ParameterValueCollection v)
			{
				return v.Parameter == parameter.Guid;
			});

			if (parameterValues == null)
			{
				parameterValues = new ParameterValueCollection(ro.Reference.Connection, parameter);
				parameterValueCollection.Add(parameterValues);
			}
			else if (parameter.ToOneValue || !parameter.SupportManyValues)
			{
				parameterValues.Clear();
			}

			parameterValues.Add(value);

			return parameterValues;
		}

		/// <summary>
		/// Removes the whole value collection for the parameter, not a single value.
		/// </summary>
		public void RemoveParameterValue(ReferenceObject ro, ProcessParameterInfo parameter)
		{
			if (ro == null)
			{
				throw new ArgumentNullException("ro");
			}

			if (parameter == null)
			{
				throw new ArgumentNullException("parameter");
			}

			var parameterValues = GetParameterValuesInternal(ro);
			parameterValues.Remove(parameterValues.FirstOrDefault(delegate(ParameterValueCollection v)
			{
				return v.Parameter == parameter.Guid;
			}));
		}

		/// <summary>
		/// Follows the same local-copy and shared-collection rules as the dialog overload of
		/// GetDialogs.
		/// </summary>
		private ObjectProcessEventHandlerCollection GetHandlers(ReferenceObject ro, bool asLocalCopy)
		{
			if (ro == null)
			{
				throw new ArgumentNullException("ro");
			}

			var guid = ro.Guid;

			if (asLocalCopy && _eventHandlersLocalCache.TryGetValue(guid, out var eventHandlers))
			{
				return eventHandlers;
			}

			eventHandlers = GetEventHandlers(ro);

			if (asLocalCopy)
			{
				eventHandlers = eventHandlers == null ? new ObjectProcessEventHandlerCollection(ro) : new ObjectProcessEventHandlerCollection(eventHandlers);
				_eventHandlersLocalCache.Add(ro.Guid, eventHandlers);
			}
			else if (eventHandlers == null)
			{
				eventHandlers = new ObjectProcessEventHandlerCollection(ro);
				if (CanChangeCollections(ro))
				{
					AddEventHandlers(eventHandlers);
				}
			}

			return eventHandlers;
		}

		private ObjectParameterValueCollection GetParameterValuesInternal(ReferenceObject ro)
		{
			return GetParameterValuesInternal(ro, UseLocalCache(ro));
		}

		private ObjectParameterValueCollection GetParameterValuesInternal(ReferenceObject ro, bool asLocalCopy)
		{
			if (ro == null)
			{
				throw new ArgumentNullException("ro");
			}

			var guid = ro.Guid;

			if (asLocalCopy && _parametersLocalCache.TryGetValue(guid, out var parameterCollection))
			{
				return parameterCollection;
			}

			parameterCollection = GetParameters(ro);

			if (asLocalCopy)
			{
				parameterCollection = parameterCollection == null ? new ObjectParameterValueCollection(ro) : new ObjectParameterValueCollection(parameterCollection);
				_parametersLocalCache.Add(ro.Guid, parameterCollection);
			}
			else if (parameterCollection == null)
			{
				parameterCollection = new ObjectParameterValueCollection(ro);
				if (CanChangeCollections(ro))
				{
					AddParameters(ro, parameterCollection);
				}
			}

			return parameterCollection;
		}

		/// <summary>
		/// Picks the container for an object. Objects with no state in their master chain use the
		/// procedure-level container; all others use their state's container. Each container is
		/// loaded once: either from the EventHandlersData XML of the procedure or state, or by
		/// filtering the legacy data down to the items that belong to that container.
		/// </summary>
		private ProcedureEventHandlersData GetEventHandlersData(ReferenceObject ro)
		{
			if (ro == null)
			{
				throw new ArgumentNullException("ro");
			}

			// Legacy data is fetched on every call, even when the container it feeds is already
			// cached.
			var legacyData = GetLegacyData<ProcedureExtendedData>();

			var state = GetStateObject(ro);
			if (state == null)
			{
				if (_eventHandlersData == null)
				{
					var dialogsData = GetDialogsData();

					_eventHandlersData = new ProcedureEventHandlersData(Procedure, dialogsData.Dialogs);

					if (legacyData == null)
					{
						DataAdapterXmlHelper.Read(Procedure.EventHandlersData, _eventHandlersData);
					}
					else
					{
						var events = legacyData.Events?.Data;
						bool haveEviewHandlers = events != null && events.Any(h => h.ExistData);

						var parameters = legacyData.Parameters?.Data;
						bool haveParameterHandlers = parameters != null && parameters.Any(p => p.HaveData);

						if (haveEviewHandlers || haveParameterHandlers)
						{
							// Called only when legacy data has handlers or parameter values to
							// distribute, and before their objects are matched to states.
							Procedure.Load(false);
						}

						if (haveEviewHandlers)
						{
							foreach (var handler in events)
							{
								// The procedure-level container keeps only handlers whose object
								// belongs to no state.
								if (GetStateObject(handler.ReferenceObject) == null)
								{
									_eventHandlersData.AddEventHandlers(handler);
								}
							}
						}

						if (haveParameterHandlers)
						{
							foreach (var parameter in parameters)
							{
								// A parameter entry without an object is resolved by its
								// ObjectGuid, and skipped if nothing matches. The resolved object
								// is stored on the legacy entry, so later state loads find it
								// without searching again.
								if (parameter.ReferenceObject == null)
								{
									ReferenceObject parameterObject = FindObjectInProcedure(Procedure, parameter.ObjectGuid);
									if (parameterObject == null)
									{
										continue;
									}

									parameter.ReferenceObject = parameterObject;
								}

								if (GetStateObject(parameter.ReferenceObject) == null)
								{
									_eventHandlersData.AddParameters(parameter);
								}
							}
						}
					}
				}

				return _eventHandlersData;
			}

			var key = state.Guid;

			if (_eventHandlersDataInStates.TryGetValue(key, out var eventHandlersData))
			{
				return eventHandlersData;
			}

			var data = GetDialogsData();
			eventHandlersData = new ProcedureEventHandlersData(state, data.Dialogs);

			if (legacyData == null)
			{
				DataAdapterXmlHelper.Read(state.EventHandlersData, eventHandlersData);
			}
			else
			{
				// Legacy dialog usings go only into state containers, never into the
				// procedure-level one.
				var dialogUsing = legacyData.DialogsData?.DialogUsing;
				bool haveDialogUsing = dialogUsing != null && dialogUsing.Count > 0;

				var events = legacyData.Events?.Data;
				bool haveEviewHandlers = events != null && events.Any(h => h.ExistData);

				var parameters = legacyData.Parameters?.Data;
				bool haveParameterHandlers = parameters != null && parameters.Any(p => p.HaveData);

				if (haveDialogUsing || haveEviewHandlers || haveParameterHandlers)
				{
					Procedure.Load(false);
				}

				if (haveDialogUsing)
				{
					var objectDialogUsing = new ObjectDialogUsingCollection(data.Dialogs);
					foreach (DialogUsingCollection d in dialogUsing.Where(delegate(DialogUsingCollection d)
					{
						// A using's Guid may name a state directly or a branch. For example, a
						// using keyed by a branch whose OwnerState has the Guid key goes into this
						// container.
						StateObject s = Procedure.FindState(d.Guid) ?? Procedure.FindBranch(d.Guid)?.OwnerState;
						return s != null && s.Guid == key;
					}))
					{
						objectDialogUsing.Add(d);
					}

					// Clears change flags set while the collection was being filled, so loading
					// alone does not count as a modification.
					objectDialogUsing.SetChanged(false);

					eventHandlersData.DialogUsing = objectDialogUsing;
				}

				if (haveEviewHandlers)
				{
					foreach (var handler in events)
					{
						StateObject s = GetStateObject(handler.ReferenceObject);
						if (s != null && s.Guid == key)
						{
							eventHandlersData.AddEventHandlers(handler);
						}
					}
				}

				if (haveParameterHandlers)
				{
					foreach (var parameter in parameters)
					{
						if (parameter.ReferenceObject == null)
						{
							ReferenceObject parameterObject = FindObjectInProcedure(Procedure, parameter.ObjectGuid);
							if (parameterObject == null)
							{
								continue;
							}

							parameter.ReferenceObject = parameterObject;
						}

						var s = GetStateObject(parameter.ReferenceObject);
						if (s != null && s.Guid == key)
						{
							eventHandlersData.AddParameters(parameter);
						}
					}
				}
			}

			_eventHandlersDataInStates.Add(key, eventHandlersData);

			return eventHandlersData;
		}

		/// <summary>
		/// Creates a new dictionary on each call, holding the procedure followed by every state.
		/// Building it loads every container.
		/// </summary>
		private Dictionary<ReferenceObject, ProcedureEventHandlersData> GetEventHandlersData()
		{
			var states = Procedure.ProcedureStates;

			var dataCollection = new Dictionary<ReferenceObject, ProcedureEventHandlersData>(states.Length + 1)
			{
				{ Procedure, GetEventHandlersData(Procedure) }
			};

			foreach (var state in states)
			{
				dataCollection.Add(state, GetEventHandlersData(state));
			}

			return dataCollection;
		}

		/// <summary>
		/// Returns only containers that are already loaded, without reading anything, or null when
		/// none are loaded.
		/// </summary>
		private List<ProcedureEventHandlersData> GetExistingEventHandlersData()
		{
			if (_eventHandlersData == null && _eventHandlersDataInStates.Count == 0)
			{
				return null;
			}

			var list = new List<ProcedureEventHandlersData>(_eventHandlersDataInStates.Count + 1);
			if (_eventHandlersData != null)
			{
				list.Add(_eventHandlersData);
			}
			list.AddRange(_eventHandlersDataInStates.Values);

			return list;
		}

		private ObjectProcessEventHandlerCollection GetEventHandlers(ReferenceObject ro)
		{
			return GetEventHandlersData(ro)?.GetEventHandlers(ro);
		}

		private ObjectParameterValueCollection GetParameters(ReferenceObject ro)
		{
			return GetEventHandlersData(ro)?.GetParameters(ro);
		}

		private void AddEventHandlers(ObjectProcessEventHandlerCollection value)
		{
			GetEventHandlersData(value.ReferenceObject).AddEventHandlers(value);
		}

		private void AddParameters(ReferenceObject ro, ObjectParameterValueCollection value)
		{
			GetEventHandlersData(ro).AddParameters(value);
		}

		/// <summary>
		/// Empties the shared handler collection before replaying each local handler set into it.
		/// It then raises the sticky flag even if nothing differed.
		/// </summary>
		private void UpdateEventHandlers(ReferenceObject ro, IEnumerable<ProcessEventHandlerCollection> handlers)
		{
			ObjectProcessEventHandlerCollection localHandlers = GetHandlers(ro, false);
			localHandlers.Clear();

			if (handlers != null)
			{
				foreach (ProcessEventHandlerCollection h in handlers)
				{
					localHandlers.Replace(h);
				}
			}

			HandlerCollectionChanged = true;
		}

		/// <summary>
		/// Each value collection is copied through its copy constructor, so shared data does not
		/// reuse the local instances.
		/// </summary>
		private void UpdateParameters(ReferenceObject ro, ObjectParameterValueCollection parameters)
		{
			ObjectParameterValueCollection localParameters = GetParameterValuesInternal(ro, false);
			localParameters.Clear();

			if (parameters != null)
			{
				foreach (ParameterValueCollection p in parameters)
				{
					localParameters.Add(new ParameterValueCollection(p));
				}
			}

			ParametersCollectionChanged = true;
		}

		public VariablesTemplateCollection VariableTemplates
		{
			get
			{
				return GetVariableTemplatesData().VariableTemplates;
			}
		}

		/// <summary>
		/// Builds the templates part on first use, from the procedure's VariableTemplatesData XML
		/// or from legacy data.
		/// </summary>
		private ProcedureVariableTemplatesData GetVariableTemplatesData()
		{
			if (_variableTemplatesData == null)
			{
				_variableTemplatesData = new ProcedureVariableTemplatesData(Connection);

				var legacyData = GetLegacyData<ProcedureExtendedData>();
				if (legacyData == null)
				{
					DataAdapterXmlHelper.Read(Procedure.VariableTemplatesData, _variableTemplatesData);
				}
				else
				{
					_variableTemplatesData.VariableTemplates = legacyData.VariableTemplates;
				}
			}

			return _variableTemplatesData;
		}

		/// <summary>
		/// Searches in a fixed order and returns the first Guid match: the procedure, its states,
		/// its branches, then the sub-objects of each state by kind. An empty Guid yields null
		/// without searching.
		/// </summary>
		private static ReferenceObject FindObjectInProcedure(ProcedureReferenceObject procedure, Guid objectGuid)
		{
			if (objectGuid == Guid.Empty)
			{
				return null;
			}

			if (procedure.Guid == objectGuid)
			{
				return procedure;
			}

			var state = procedure.FindState(objectGuid);
			if (state != null)
			{
				return state;
			}

			var branch = procedure.FindBranch(objectGuid);
			if (branch != null)
			{
				return branch;
			}

			var states = procedure.ProcedureStates;

			var accessList = states.OfType<ChangingAccessObject>().SelectMany(a => a.GetChangingAccesses()).FirstOrDefault(delegate(ChangingAccessListObject obj)
			{
				return obj.Guid == objectGuid;
			});
			if (accessList != null)
			{
				return accessList;
			}

			var access = states.OfType<ChangingAccessObject>().SelectMany(a => a.GetChangingAccesses()).SelectMany(a => a.GetAccesses()).FirstOrDefault(delegate(AccessObject obj)
			{
				return obj.Guid == objectGuid;
			});
			if (access != null)
			{
				return access;
			}

			var message = states.OfType<DeliveryObject>().SelectMany(d => d.Messages).FirstOrDefault(delegate(StateMailObject obj)
			{
				return obj.Guid == objectGuid;
			});
			if (message != null)
			{
				return message;
			}

			var parameter = states.OfType<ParametrizationObject>().SelectMany(p => p.ChangedParameters).FirstOrDefault(delegate(ChangedParameterObject obj)
			{
				return obj.Guid == objectGuid;
			});
			if (parameter != null)
			{
				return parameter;
			}

			var sign = states.OfType<SignObject>().SelectMany(s => s.Signs).FirstOrDefault(delegate(SignReferenceObject obj)
			{
				return obj.Guid == objectGuid;
			});
			if (sign != null)
			{
				return sign;
			}

			var stage = states.OfType<StageChangingObject>().SelectMany(s => s.ChangedStages).FirstOrDefault(delegate(ChangingStageReferenceObject obj)
			{
				return obj.Guid == objectGuid;
			});
			if (stage != null)
			{
				return stage;
			}

			var solution = states.OfType<WorkObject>().SelectMany(w => w.Solutions).FirstOrDefault(delegate(InitSolutionReferenceObject obj)
			{
				return obj.Guid == objectGuid;
			});
			if (solution != null)
			{
				return solution;
			}

			return null;
		}

		/// <summary>
		/// Walks up MasterObject links to the nearest state. For example, an object whose master is
		/// a StateObject yields that state, while reaching the procedure, or the end of the chain,
		/// yields null.
		/// </summary>
		private static StateObject GetStateObject(ReferenceObject ro)
		{
			while (ro != null)
			{
				if (ro is StateObject state)
				{
					return state;
				}

				if (ro is ProcedureReferenceObject)
				{
					return null;
				}

				ro = ro.MasterObject;
			}

			return null;
		}

		/// <summary>
		/// Only the nearest state or branch in the master chain decides. An object with neither
		/// above it never uses a local copy.
		/// </summary>
		private static bool UseLocalCache(ReferenceObject ro)
		{
			while (ro != null && !(ro is StateObject || ro is BranchObject))
			{
				ro = ro.MasterObject;
			}

			return ro != null && ro.Changing;
		}

		/// <summary>
		/// New shared collections may be registered only while the owning procedure is in change
		/// mode.
		/// </summary>
		private static bool CanChangeCollections(ReferenceObject ro)
		{
			while (ro != null && !(ro is ProcedureReferenceObject))
			{
				ro = ro.MasterObject;
			}

			return ro != null && ro.Changing;
		}

		public void ChangeData(Dictionary<Guid, Guid> map)
		{
			throw new NotSupportedException();
		}

		public void CopyData(Dictionary<Guid, ReferenceObject> map)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Without a legacy adapter, this copies the prototype's XML text into this procedure's
		/// fields, substituting Guids, and matches states to prototype states by index. The
		/// prototype therefore needs at least as many states as this procedure. With a legacy
		/// adapter, the work is passed to it.
		/// </summary>
		public void ReplaceExtendedData(ProcedureReferenceObject prototype, Dictionary<Guid, Guid> replaceMap)
		{
			var legacyAdapter = GetLegacyDataAdapter<ProcedureExtendedDataAdapter>();
			if (legacyAdapter == null)
			{
				// Guid.ToString() gives the default format, with lowercase hex digits and hyphens.
				// Only text in exactly that form is replaced.
				var map = replaceMap.ToDictionary(delegate(KeyValuePair<Guid, Guid> p)
				{
					return p.Key.ToString();
				}, delegate(KeyValuePair<Guid, Guid> p)
				{
					return p.Value.ToString();
				});

				ReplaceExtendedData(Procedure.VariablesData, prototype.VariablesData, map);
				ReplaceExtendedData(Procedure.EventHandlersData, prototype.EventHandlersData, map);
				ReplaceExtendedData(Procedure.DialogsData, prototype.DialogsData, map);

				var states = Procedure.ProcedureStates;
				var prototypeStates = prototype.ProcedureStates;

				for (int i = 0; i < states.Length; i++)
				{
					var state = states[i];
					var prototypeState = prototypeStates[i];

					// Remembers whether the state was already changing, so EndChanges is called
					// only for an edit session started here.
					bool changing = state.Changing;
					if (!changing)
					{
						state.BeginChanges(false);
					}

					ReplaceExtendedData(state.EventHandlersData, prototypeState.EventHandlersData, map);

					if (!changing)
					{
						state.EndChanges();
					}
				}
			}
			else
			{
				legacyAdapter.ReplaceExtendedData(prototype, replaceMap);
			}
		}

		/// <summary>
		/// A null or empty prototype value leaves the target field unchanged rather than clearing
		/// it. Pairs are applied one after another to the running result, so a replacement value
		/// equal to a later key would be replaced again.
		/// </summary>
		private static void ReplaceExtendedData(SelroLia.DOCs.Model.Parameters.StringParameter parameter, SelroLia.DOCs.Model.Parameters.StringParameter prototypeParameter, Dictionary<string, string> replaceMap)
		{
			string value = prototypeParameter.Value;

			if (string.IsNullOrEmpty(value))
			{
				return;
			}

			foreach (var item in replaceMap)
			{
				value = value.Replace(item.Key, item.Value);
			}

			parameter.Value = value;
		}

		/// <summary>
		/// Empties the object's parameter values, dialog usings and handlers, using a local copy or
		/// shared data according to UseLocalCache. The collections themselves remain in place.
		/// </summary>
		public void RemoveExtendedData(ReferenceObject ro)
		{
			foreach (var parameterValues in GetParameterValues(ro))
			{
				parameterValues.Clear();
			}

			GetDialogs(ro)?.Clear();

			foreach (var handlers in GetHandlers(ro))
			{
				handlers.Clear();
			}
		}
	}
}
