/*
 * Describes a transition, meaning the answer to a task, by its serialized guid. The branch object
 * and its target state are resolved lazily and cached. Setting TransitionGuid or Transition resets
 * the dependent caches. The Transition getter loads the branch from the procedure through
 * LoadTransition, and TargetState is derived from that branch. ClearDataCache drops the cached
 * objects but keeps the guids, so the next read reloads them.
 */
using System;
using System.Xml.Serialization;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.Processes.Events.Contexts.Data
{
	/// <summary>
	/// Данные контекста события, связанные с ответом на задачу
	/// </summary>
	[Serializable]
	public class TransitionContextData : ProcessActionContextData
	{
		#region Поля

		/// <summary>
		/// The guid is the persistent key; _transition and _targetState are caches rebuilt from it
		/// and StateGuid.
		/// </summary>
		private Guid _transitionGuid;
		private BranchObject _transition;
		private StateObject _targetState;

		/// <summary>
		/// Each cache has its own lock, so filling one doesn't block readers of the other.
		/// </summary>
		private readonly object _transitionSync = new object();
		private readonly object _targetStateSync = new object();

		#endregion

		#region Конструкторы

		/// <summary>
		/// .ctor
		/// </summary>
		public TransitionContextData()
		{
		}

		/// <inheritdoc />
		public TransitionContextData(BranchObject branch, ActiveActionReferenceObject action)
			: base(action)
		{
			Transition = branch ?? throw new ArgumentNullException(nameof(branch));
		}

		/// <inheritdoc />
		internal TransitionContextData(TransitionContextData data)
			: base(data)
		{
		}

		#endregion

		#region Свойства

		/// <summary>
		/// Уникальный идентификатор текущего объекта процесса
		/// </summary>
		[XmlAttribute]
		public Guid StateGuid { get; set; }

		/// <summary>
		/// Уникальный идентификатор текущего перехода процесса
		/// </summary>
		[XmlAttribute]
		public Guid TransitionGuid
		{
			get => _transitionGuid;
			set
			{
				// An unchanged value returns early and keeps the already loaded caches.
				if (_transitionGuid == value)
					return;

				lock (_transitionSync)
				{
					_transitionGuid = value;
					_transition = null;
				}

				// The target state depends on the transition, so it must be reloaded too.
				_targetState = null;
			}
		}

		/// <summary>
		/// Текущий переход процесса
		/// </summary>
		[XmlIgnore]
		public BranchObject Transition
		{
			get
			{
				// An empty guid means there is no transition, and the getter returns null without
				// loading.
				if (_transition == null && _transitionGuid != Guid.Empty)
				{
					lock (_transitionSync)
					{
						if (_transition == null)
						{
							// On a system connection, loading runs under the lock object for the
							// processes storage.
							if (Connection.IsSystem)
							{
								var storage = ProcessesReferencesStorage.GetStorage(this);

								lock (ProcessStateLocker.GetLockObject(storage))
									LoadTransition(storage);
							}
							else
								LoadTransition();
						}
					}
				}

				return _transition;
			}
			set
			{
				if (_transition == value)
					return;

				lock (_transitionSync)
				{
					_transition = value;
					_transitionGuid = value != null ? value.Guid : Guid.Empty;
				}

				// Recording the owning state lets LoadTransition search only that state's
				// branches.
				StateGuid = value?.MasterObject.Guid ?? Guid.Empty;

				lock (_targetStateSync)
					_targetState = null;
			}
		}

		/// <summary>
		/// Целевое состояние
		/// </summary>
		[XmlIgnore]
		public StateObject TargetState
		{
			get
			{
				if (_targetState == null)
				{
					lock (_targetStateSync)
					{
						if (_targetState == null)
							_targetState = Transition?.GetTargetState();
					}
				}

				return _targetState;
			}
		}

		/// <inheritdoc />
		[XmlIgnore]
		public override ReferenceObject ReferenceObject => Transition;

		private void LoadTransition(ReferencesStorage storage = null)
		{
			var procedure = GetStorageProcedure(ref storage);
			// If no procedure resolves, _transition stays null and the next read tries again.
			if (procedure == null)
				return;

			// When StateGuid is set but that state isn't found, _transition stays null and no
			// procedure-wide search is made.
			if (StateGuid != Guid.Empty)
			{
				var state = procedure.FindState(StateGuid);
				if (state != null)
				{
					_transition = state.BranchesReference.Find(_transitionGuid);
					return;
				}
			}
			else
				_transition = procedure.FindBranch(_transitionGuid);
		}

		internal T CreateProxyTargetState<T>(Func<ReferenceObject, MacroContext, T> creator, MacroContext context)
		{
			// With no target state, the creator is never called and default(T) is returned.
			return TargetState != null ? creator(TargetState, context) : default(T);
		}

		internal T CreateProxySolution<T>(Func<ReferenceObject, MacroContext, T> creator, MacroContext context)
		{
			return Transition != null ? creator(Transition, context) : default(T);
		}

		#endregion

		#region Переопределенные методы

		/// <inheritdoc />
		protected internal override void ClearDataCache(bool unregisterData)
		{
			base.ClearDataCache(unregisterData);

			// The guids are kept, so the next read of Transition reloads from storage.
			_transition = null;
			_targetState = null;
		}

		/// <inheritdoc />
		protected override void Copy(EventContextData data)
		{
			if (data is TransitionContextData d)
			{
				StateGuid = d.StateGuid;
				// The fields are written directly, bypassing the setters, so the copied caches
				// aren't cleared.
				_transitionGuid = d._transitionGuid;
				_transition = d._transition;
				_targetState = d._targetState;
			}

			base.Copy(data);
		}

		#endregion
	}
}
