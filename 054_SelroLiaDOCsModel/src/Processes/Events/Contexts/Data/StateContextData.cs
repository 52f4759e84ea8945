/*
 * Binds event data to one process state. The state is stored by Guid and class Guid for
 * serialization, and the StateObject is resolved lazily under locks. ExitCore, ExitToStateCore and
 * Complete convert caller input into Guids, ObjectInfo lists, CommentInfo arrays and variable
 * collections through the private helpers. Each of them then calls Exit on the state. When
 * TransitionGuid is set, it takes the place of the inherited current-transition lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Resources;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.ProcessActions;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Processes.Events.Contexts.Data
{
	/// <summary>
	/// Данные контекста события, связанные с маршрутной карточкой
	/// </summary>
	[Serializable]
	public class StateContextData : ProcessActionContextData
	{
		#region Поля

		/// <summary>
		/// The Guid is the persisted identity, and _state is a cache; _stateSync guards the two
		/// together.
		/// </summary>
		private Guid _stateGuid;
		private StateObject _state;
		private readonly object _stateSync = new object();

		#endregion

		#region Конструкторы

		/// <summary>
		/// .ctor
		/// </summary>
		public StateContextData()
		{
		}

		/// <inheritdoc />
		public StateContextData(StateObject state, ActiveActionReferenceObject activeAction)
			: base(activeAction)
		{
			State = state;
		}

		/// <inheritdoc />
		public StateContextData(StateObject state, ProcessActionContextData data)
			: base(data)
		{
			State = state;
		}

		/// <inheritdoc />
		public StateContextData(StateObject state)
		{
			State = state ?? throw new ArgumentNullException(nameof(state));
			// Without an active action, the connection is taken from the state's reference.
			Connection = state.Reference.Connection;
		}

		/// <inheritdoc />
		protected StateContextData(StateContextData data)
			: base(data)
		{
			_stateGuid = data._stateGuid;
			_state = data._state;
		}

		#endregion

		#region Свойства

		/// <summary>
		/// Уникальный идентификатор текущего объекта процесса
		/// </summary>
		[XmlAttribute]
		public Guid StateGuid
		{
			get => _stateGuid;
			set
			{
				// Assigning the same Guid keeps the cached state. A different Guid clears the
				// cache so that the next read of State reloads.
				if (_stateGuid == value)
					return;

				lock (_stateSync)
				{
					_stateGuid = value;
					_state = null;
				}
			}
		}

		/// <summary>
		/// Уникальный идентификатор класса текущего объекта процесса
		/// </summary>
		[XmlAttribute]
		public Guid StateClassGuid { get; set; }

		/// <summary>
		/// Текущий объект процесса
		/// </summary>
		[XmlIgnore]
		public StateObject State
		{
			get
			{
				// The field is read once without a lock and read again inside it, so only one
				// thread loads the state while the others reuse the result.
				var state = _state;
				if (state == null && _stateGuid != Guid.Empty)
				{
					lock (_stateSync)
					{
						state = _state;
						if (state == null)
						{
							// On a system connection the load also holds the storage lock from
							// ProcessStateLocker. Locks are then taken in the order _stateSync,
							// storage, and then the procedure lock inside LoadState.
							if (Connection.IsSystem)
							{
								var storage = ProcessesReferencesStorage.GetStorage(this);

								lock (ProcessStateLocker.GetLockObject(storage))
									LoadState(ref state, storage);
							}
							else
								LoadState(ref state);
						}
					}
				}

				return state;
			}
			set
			{
				// The comparison is by reference, so assigning the same object does nothing.
				// Otherwise both Guids follow the new value, or become Guid.Empty for null.
				if (_state == value)
					return;

				lock (_stateSync)
				{
					_state = value;
					_stateGuid = value != null ? value.Guid : Guid.Empty;
					StateClassGuid = value?.Class.Guid ?? Guid.Empty;
				}
			}
		}

		/// <summary>
		/// Уникальный идентификатор перехода из текущего объекта процесса,
		/// по которому пришла задача
		/// </summary>
		[XmlAttribute]
		public Guid TransitionGuid { get; set; }

		/// <inheritdoc />
		[XmlIgnore]
		public override ReferenceObject ReferenceObject => State;

		private void LoadState(ref StateObject state, ReferencesStorage storage = null)
		{
			// When no procedure is found, the method returns with state still null, and the getter
			// returns null.
			var procedure = GetStorageProcedure(ref storage);
			if (procedure == null)
				return;

			lock (ProcessStateLocker.GetLockObject(procedure))
			{
				var referenceLoadSetting = procedure.ProcedureStatesReference;
				try
				{
					// The load settings are narrowed to the stored class before the search. They
					// are cleared in finally, so the narrowing does not stay on the procedure's
					// states reference, even after an exception.
					referenceLoadSetting.SetLoadSettings(StateClassGuid);

					if (Connection.IsSystem)
						referenceLoadSetting.LoadSettings.SetStaticReferences(storage);

					// Assigning both the local and the field caches the result. Only system
					// connections then load the found state with the prepared settings.
					state = _state = procedure.FindState(_stateGuid);
					if (Connection.IsSystem && state != null)
						state.Load(referenceLoadSetting.LoadSettings);
				}
				finally
				{
					referenceLoadSetting.LoadSettings.Clear();
				}
			}
		}

		internal bool ExitCore(EventContext context, ICollection<string> transitionNames, IEnumerable<ObjectAccessor> objects,
			Dictionary<string, object> localVariables, string comment, DateTime startDate)
		{
			// Transition names are resolved against this state's branches. Exit then receives them
			// with the converted objects, comments and variables, and with the start date given by
			// the caller.
			var state = State;
			var transitions = GetTransitions(state, transitionNames);
			var nextObjects = GetNextObjects(objects);
			var comments = GetComments(comment);
			var localVariableChanges = GetLocalVariableChanges(context, localVariables);

			return state.Exit(ActiveAction, startDate, transitions, nextObjects, null, null, comments, null, localVariableChanges);
		}

		internal bool ExitToStateCore(EventContext context, string stateName, IEnumerable<ObjectAccessor> objects,
			Dictionary<string, object> localVariables, string comment)
		{
			var state = State;
			// An empty stateName succeeds with no target states. An unknown name, or one naming an
			// exception state, returns false without exiting.
			if (!TryGetStates(state, stateName, out var states))
				return false;

			var nextObjects = GetNextObjects(objects);
			var comments = GetComments(comment);
			var localVariableChanges = GetLocalVariableChanges(context, localVariables);

			// Unlike ExitCore, this passes target state Guids in the transitions position and uses
			// the current time as the start date.
			return state.Exit(ActiveAction, DateTime.Now, states, nextObjects, null, null, comments, null, localVariableChanges);
		}

		internal bool Complete(ICollection<string> transitionNames, IEnumerable<ObjectAccessor> objects, string comment)
		{
			// Completes an exception state. It needs an active action and a current state that is
			// an ExceptionObject, and returns false otherwise.
			var activeAction = ActiveAction;
			var exceptionState = activeAction != null ? State as ExceptionObject : null;
			if (activeAction == null || exceptionState == null)
				return false;

			// The state that raised the exception comes from the active action's exception data.
			// Its branches, not those of the exception state, supply the transition Guids.
			var outerData = activeAction.GetData<ActiveActionExceptionData>().Data as StateContextData;
			if (outerData == null)
				return false;

			var transitions = GetTransitions(outerData.State, transitionNames);
			const int versionState = 1;

			var user = Connection.ClientView.GetUser();
			var nextObjects = GetNextObjects(objects);
			// CommentInfo.Make is called here even for a blank comment, whereas GetComments would
			// skip it.
			var tasksComments = CommentInfo.Make(user, comment, true);

			return exceptionState.Exit(activeAction, versionState, transitions, nextObjects, null, user, tasksComments, null, null, null);
		}

		private static bool TryGetStates(StateObject state, string stateName, out List<Guid> states)
		{
			// The list is created before any check, so callers always get a non-null list.
			states = new List<Guid>();
			if (string.IsNullOrEmpty(stateName))
				return true;

			var targetState = state.OwnerProcedure.ProcedureStatesReference.Find(stateName);
			if (targetState == null || targetState is ExceptionObject)
				return false;

			states.Add(targetState.Guid);
			return true;
		}

		private List<Guid> GetTransitions(StateObject state, ICollection<string> transitionNames)
		{
			// Each name is either a Guid string, which must equal a branch Guid, or a branch name
			// as returned by GetName for the active action. Example: ["Approve"] on a state with a
			// branch named Approve gives [that branch's Guid]; an unknown name throws
			// ArgumentException, and null names give an empty list.
			var transitions = new List<Guid>();
			if (transitionNames == null)
				return transitions;

			var stateBranches = state.StateBranches;
			foreach (var transitionName in transitionNames)
			{
				Guid transition;
				if (Guid.TryParse(transitionName, out transition))
				{
					if (!stateBranches.Any(b => b.Guid == transition))
						throw new ArgumentException(string.Format(Resources.Strings.Texts.StateNotContainsBranchFormat, transitionName));
				}
				else
				{
					var branch = stateBranches.FirstOrDefault(b => b.GetName(ActiveAction) == transitionName);
					if (branch == null)
						throw new ArgumentException(string.Format(Resources.Strings.Texts.StateNotContainsBranchFormat, transitionName));

					transition = branch.Guid;
				}

				transitions.Add(transition);
			}

			return transitions;
		}

		private static List<ObjectInfo> GetNextObjects(IEnumerable<ObjectAccessor> objects)
		{
			// Null input yields null rather than an empty list, and every accessor is wrapped with
			// both flags set to true.
			return objects?.Select(obj => ObjectInfo.Create(obj.Object, true, true)).ToList();
		}

		private CommentInfo[] GetComments(string comment)
		{
			// Blank or whitespace comments produce null, so Exit receives no comments.
			return string.IsNullOrWhiteSpace(comment)
				? null
				: CommentInfo.Make(Connection.ClientView.GetUser(), comment, true);
		}

		private ProcessVariableCollection GetLocalVariableChanges(EventContext context, Dictionary<string, object> localVariables)
		{
			// When no variables are given, null is passed to Exit. Otherwise the values are
			// applied into a new collection on this connection.
			if (localVariables.IsNullOrEmpty())
				return null;

			var changes = new ProcessVariableCollection(Connection);
			VariableHelper.UpdateOrAddVariables(changes, context, localVariables);

			return changes;
		}

		#endregion

		#region Переопределенные методы

		internal override Guid GetCurrentTransitionGuid()
		{
			// A transition Guid stored on this data takes precedence over the inherited lookup.
			return TransitionGuid != Guid.Empty
				? TransitionGuid
				: base.GetCurrentTransitionGuid();
		}

		/// <inheritdoc />
		protected internal override void ClearDataCache(bool unregisterData)
		{
			base.ClearDataCache(unregisterData);
			// Only the cached object is dropped and the Guids remain, so State reloads on the next
			// read.
			_state = null;
		}

		/// <inheritdoc />
		protected override void Copy(EventContextData data)
		{
			if (data is StateContextData d)
			{
				// The backing fields are copied directly, which bypasses the State setter and its
				// lock and shares the cached object with the source.
				_stateGuid = d._stateGuid;
				_state = d._state;
				TransitionGuid = d.TransitionGuid;
			}

			base.Copy(data);
		}

		#endregion
	}
}
