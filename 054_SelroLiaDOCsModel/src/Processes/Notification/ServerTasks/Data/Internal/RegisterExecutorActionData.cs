using System;
using System.ComponentModel;
using System.Xml.Serialization;
using JetBrains.Annotations;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.References.ProcessActions;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Data.Internal
{
	/// <summary>
	/// Содержит данные процесса, используемого для регистрации исполнителей и инициирования события для оповестнения зарегестрированных исполнителей.
	/// </summary>
	[Serializable]
	public class RegisterExecutorActionData : EventContextData
	{
		#region Конструкторы

		/// <summary>
		/// Parameterless constructor for XML serialization.
		/// </summary>
		public RegisterExecutorActionData()
		{
		}

		public RegisterExecutorActionData(ServerConnection connection) : base(connection)
		{
		}

		#endregion

		#region Поля

		/// <summary>
		/// Each GUID is the serialized identity, and the object next to it is a lazily resolved
		/// cache of that identity.
		/// </summary>
		Guid _processActionGuid;
		ProcessActionReferenceObject _processAction;

		Guid _solutionGuid;
		BranchObject _solution;

		#endregion

		#region Свойства

		/// <summary>
		/// Event data of the process action that is handed to event handlers through GetRealData.
		/// </summary>
		public ProcessActionContextData SubData { get; set; }

		/// <summary>
		/// Получает или задает уникальный идентификатор действия процесса.
		/// </summary>
		[XmlAttribute]
		public Guid ActionGuid
		{
			get => _processActionGuid;
			set
			{
				// Setting the identifier drops the cached action, so the next read resolves the
				// new one.
				_processActionGuid = value;
				_processAction = null;
			}
		}

		/// <summary>
		/// Получает или задает действие процесса.
		/// </summary>
		[XmlIgnore]
		public ProcessActionReferenceObject ProcessAction
		{
			get
			{
				// An action that is no longer current is discarded and looked up again.
				if (_processAction?.IsNotActual ?? false)
					_processAction = null;

				// The lookup runs only for a non-empty identifier. An empty one yields null.
				if (_processAction == null && _processActionGuid != Guid.Empty)
				{
					var processActionsReference = ProcessesReferencesStorage.GetActionsIfSystem(this);
					_processAction = processActionsReference.Find(_processActionGuid);
				}

				return _processAction;
			}
			set
			{
				_processAction = value;
				// A null action also resets the identifier to Guid.Empty.
				_processActionGuid = value?.Guid ?? Guid.Empty;
			}
		}

		/// <summary>
		/// Получает идентификаторы пользователей, зарегистрированных в качестве исполнителей.
		/// </summary>
		public Guid[] Users { get; set; }

		/// <summary>
		/// Получает или задает время приема действия.
		/// </summary>
		[XmlAttribute]
		public DateTime AcceptingTime { get; set; }

		/// <summary>
		/// Получает или задает значение, определяющее, необходимо ли обновить исполнителей действий.
		/// </summary>
		[XmlAttribute]
		public bool UpdateRuntimeExecutors { get; set; }

		/// <summary>
		/// Получает или задает состояние процесса.
		/// </summary>
		[XmlAttribute]
		public Guid StateGuid { get; set; }

		/// <summary>
		/// Получает или задает уникальный идентификатор решения, связанного с выбранными действиями процесса.
		/// </summary>
		[XmlAttribute]
		public Guid SolutionGuid
		{
			get => _solutionGuid;
			set
			{
				_solutionGuid = value;
				_solution = null;
			}
		}

		/// <summary>
		/// Получает или задает решение, связанное с выбранными действиями процесса.
		/// </summary>
		[XmlIgnore]
		public BranchObject Solution
		{
			get
			{
				// Without a process or procedure the solution stays null, and the lookup is
				// retried on the next read.
				if (_solution == null && SolutionGuid != Guid.Empty)
				{
					var procedure = Process?.StorageProcedure;

					if (procedure != null)
					{
						// When a state is known, the branch is searched only within that state.
						// Otherwise the whole procedure is searched.
						if (StateGuid != Guid.Empty)
						{
							var state = procedure.FindState(StateGuid);

							if (state != null)
								_solution = state.BranchesReference.Find(SolutionGuid);
						}
						else
						{
							_solution = procedure.FindBranch(SolutionGuid);
						}
					}
				}

				return _solution;
			}
			set
			{
				_solution = value;
				_solutionGuid = value?.Guid ?? Guid.Empty;
				// The state is taken from the branch's master object, so the GUIDs and the cached
				// branch stay consistent.
				StateGuid = value?.MasterObject.Guid ?? Guid.Empty;
			}
		}

		/// <summary>
		/// Получает значение, определяющее, является ли текущий переход выходом из процесса.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(false)]
		public bool IsFinish { get; set; }

		#endregion

		#region Методы

		internal override EventContextData GetRealData() => SubData;

		/// <inheritdoc />
		protected internal override void OnDeserialized(ServerConnection connection)
		{
			base.OnDeserialized(connection);
			SubData?.OnDeserialized(connection);
		}

		/// <inheritdoc />
		protected override void OnProcessLoaded(ProcessReferenceObject process)
		{
			if (SubData != null && SubData.ProcessGuid == process.Guid)
				SubData.Process = process;
		}

		internal ObjectAccessor CreateProxyExecutor([NotNull] Func<User, MacroContext, ObjectAccessor> creator, [NotNull] MacroContext context)
		{
			// Only the first user is used. With no users, no executor is created.
			if (Users.IsNullOrEmpty())
				return null;

			// An identifier that matches no user yields null instead of calling the creator.
			if (context.Connection.References.Users.Find(Users[0]) is User user)
				return creator(user, context);

			return null;
		}

		/// <inheritdoc />
		protected internal override void ClearDataCache(bool unregisterData)
		{
			base.ClearDataCache(unregisterData);
			// Drops the cached objects, so they are resolved again from their GUIDs.
			_processAction = null;
			_solution = null;
			SubData?.ClearDataCache(unregisterData);
		}

		/// <inheritdoc />
		protected override void OnDisposing(bool disposing)
		{
			base.OnDisposing(disposing);
			SubData?.Dispose();
			SubData = null;
		}

		#endregion
	}
}
