/*
 * Represents one stored business process. It gives typed access to the process's name, status,
 * dates and serialized variable data, and to its links to the procedure, active actions, process
 * actions, comments and predefined executors. Start, Pause, Resume, Finish and termination do not
 * edit the record directly. Each builds a workflow action and hands it to WorkflowDispatcher,
 * through Register or RegisterSequence depending on the command and whether the connection is a
 * system one. Termination first walks the chain of processes joined through parent active actions,
 * collecting children before the process itself, and then registers one terminate action per
 * process. An administrator check gates Terminate, Pause, Resume and the Ignore/Retry handling.
 * Its result is cached until a reload, save, cancel or delete clears that cache together with the
 * lazily built extended-data adapter, which also takes part in change tracking.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Processes.Dispatching;
using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Events.Handlers;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Data.Internal;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Resources;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.ProcessActions;
using SelroLia.DOCs.Model.References.ProcessActions.UserState;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Processes
{
	/// <summary>
	/// A process record of ProcessesReference. The nested Fields, Relations and Groups hold the
	/// identifiers its properties use to reach parameters and links.
	/// </summary>
	public class ProcessReferenceObject : SpecialReferenceObject<ProcessesReference>
	{
		#region static methods

		/// <summary>
		/// Parameter identifiers that the properties below pass to ParameterValues.
		/// </summary>
		public static class Fields
		{
			public static readonly Guid Name = new Guid("9b165c8d-5bb7-4a93-95f8-2534cf7ca8fc");
			public static readonly Guid Status = new Guid("cc06378b-4987-4322-a69d-6bcbb295cdf7");
			public static readonly Guid PlanEndTime = new Guid("212b560e-88e0-482f-8070-1e5a350a5950");
			public static readonly Guid FinishDateTime = new Guid("e34fb2ac-21a7-46d2-9e97-21de8c880121");
			public static readonly Guid VariablesData = new Guid("3fa6ee38-a45c-4d4e-970f-2fc2ccb1c638");

			/// <summary>
			/// Alias holding the same Guid as VariablesData, so code still using it reads the same
			/// parameter.
			/// </summary>
			[Obsolete("Use VariablesData")]
			public readonly static Guid ExtendedData = VariablesData;
		}

		/// <summary>
		/// Relation identifiers used with GetObject, SetLinkedObject, the storage-link helpers and
		/// the to-one/to-many link managers.
		/// </summary>
		public static class Relations
		{
			public readonly static Guid Objects = new Guid("cf72b950-52d9-4089-a07b-efad09ed613c");
			public readonly static Guid Procedure = new Guid("44c3a825-ef4a-4ecb-a291-1048db42d5cb");
			public readonly static Guid ActiveActions = new Guid("721f2a2a-3dc2-4578-b3c5-4224f8d8a1e0");
			public readonly static Guid Actions = new Guid("56cf584b-7206-47d1-9aa8-81faf7484dc8");
			public readonly static Guid ParentActiveAction = new Guid("64eb9bfc-eacb-4d79-b435-8281e5d1e6b7");
			public readonly static Guid Comments = new Guid("dff07b7b-e57d-4a52-a472-5e31cb8b5f77");
		}

		/// <summary>
		/// Group identifier that ActiveExecutorsLink looks up in the to-many manager and that
		/// PredefinedExecutors passes to GetObjects.
		/// </summary>
		public static class Groups
		{
			public readonly static Guid PredefinedExecutors = new Guid("94c0afd1-9e5b-4761-8b2a-550f6b531339");
		}

		/// <summary>
		/// Converter attached to StatusTypes. It offers the seven statuses as standard values and
		/// renders a status as text through Converter.GetString.
		/// </summary>
		public class StatusTypeConverter : TypeConverter
		{
			/// <summary>
			/// Held as ints, in declaration order, matching the Int32Parameter that stores the
			/// status.
			/// </summary>
			private readonly static int[] _values = new int[] { (int)StatusTypes.Running, (int)StatusTypes.Run, (int)StatusTypes.Paused, (int)StatusTypes.Terminated, (int)StatusTypes.Completed, (int)StatusTypes.Terminating, (int)StatusTypes.Errored };
			private readonly static Type _stringType = typeof(string);

			public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
			{
				return true;
			}

			public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
			{
				return new StandardValuesCollection(_values);
			}

			public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
			{
				if (destinationType == _stringType)
					return true;
				return base.CanConvertTo(context, destinationType);
			}

			public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
			{
				// Only a StatusTypes value going to string is handled here. Any other value or
				// target type falls back to the base TypeConverter.
				if (destinationType == _stringType && value is StatusTypes)
				{
					StatusTypes stateType = (StatusTypes)value;
					return Converter.GetString(stateType);
				}
				return base.ConvertTo(context, culture, value, destinationType);
			}
		}

		/// <summary>
		/// Values 0 to 6 follow declaration order and are the integers written to the Status
		/// parameter, so reordering members would change the meaning of stored records.
		/// </summary>
		[TypeConverter(typeof(StatusTypeConverter))]
		public enum StatusTypes
		{
			Running,
			Run,
			Paused,
			Terminated,
			Completed,
			Terminating,
			Errored,
		}

		#endregion

		/// <summary>
		/// Null means not yet computed. GetIsAdministratorCachedValue fills it, and ClearCache
		/// resets it.
		/// </summary>
		private bool? _isAdministratorCachedValue;

		//Store
		//-----------------------------------

		private IProcessExtendedDataAdapter _extendedDataAdapter;
		/// <summary>
		/// Lock used only for the double-checked creation in ExtendedDataAdapter.
		/// </summary>
		private readonly object _extendedDataAdapterSync = new object();

		internal ProcessReferenceObject(ProcessesReference reference)
			: base(reference)
		{
		}

		#region properties

		/// <summary>
		/// Hides the base Class and yields null when the class is not a ProcessesType.
		/// </summary>
		public new ProcessesType Class => base.Class as ProcessesType;

		//Поля
		//---------------------------

		public StringParameter Name => this.ParameterValues[Fields.Name] as StringParameter;

		public DateTimeParameter FinishDateTime => this.ParameterValues[Fields.FinishDateTime] as DateTimeParameter;

		public DateTimeParameter PlanEndTime => this.ParameterValues[Fields.PlanEndTime] as DateTimeParameter;

		public Int32Parameter Status => this.ParameterValues[Fields.Status] as Int32Parameter;

		/// <summary>
		/// The raw int is cast directly, so a stored number outside 0 to 6 becomes an unnamed enum
		/// value rather than an error.
		/// </summary>
		public StatusTypes StatusType
		{
			get { return (StatusTypes)Status.Value; }
			set { Status.Value = (int)value; }
		}

		[Obsolete("Use Status")]
		public Int32Parameter State => this.ParameterValues[Fields.Status] as Int32Parameter;

		/// <summary>
		/// Obsolete with error set to true, so any use fails to compile. Both accessors also throw
		/// at run time.
		/// </summary>
		[Obsolete("Use StatusType", true)]
		public StatusTypes StateType
		{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		/// <summary>
		/// Reading this creates the extended-data adapter on first use.
		/// </summary>
		public TaskSendMode TaskSendMode => ExtendedDataAdapter.TaskSendMode;

		/// <summary>
		/// Serialized variable text that the extended-data adapter works from.
		/// </summary>
		internal StringParameter VariablesData => this.ParameterValues[Fields.VariablesData] as StringParameter;

		//Связь с процедурой
		//---------------------------

		public ProcedureReferenceObject Procedure
		{
			// Goes through GetObject/SetLinkedObject. StorageProcedure below uses the storage-link
			// helpers on the same relation instead.
			get { return GetObject(Relations.Procedure) as ProcedureReferenceObject; }
			set { SetLinkedObject(Relations.Procedure, value); }
		}

		public ProcedureReferenceObject StorageProcedure
		{
			get { return this.GetStorageLinkedObject<ProcedureReferenceObject>(Relations.Procedure); }
			set { this.SetStorageLinkedObject(Relations.Procedure, value); }
		}

		/// <summary>
		/// On a normal connection this is the reference behind the procedure link. On a system
		/// connection it is fetched from ProcessesReferencesStorage, keyed by this process's Guid.
		/// </summary>
		internal ProceduresReference ProcedureReference
		{
			get
			{
				var connection = Reference.Connection;
				if (!connection.IsSystem)
					return (ProceduresReference)ProcedureLink.LinkReference;
				return ProcessesReferencesStorage.Get<ProceduresReference>(connection, Guid);
			}
		}

		/// <summary>
		/// Index into the to-one manager by the procedure relation id.
		/// </summary>
		public OneToOneLink ProcedureLink => ((RelationManager<OneToOneLink>)Links.ToOne)[Relations.Procedure];

		//Связь с активными действиями
		//---------------------------

		public OneToManyLink ActiveActionsLink => ((RelationManager<OneToManyRelation>)Links.ToMany)[Relations.ActiveActions] as OneToManyLink;

		/// <summary>
		/// Indexed by the group id rather than a relation id.
		/// </summary>
		public OneToManyRelation ActiveExecutorsLink => ((RelationManager<OneToManyRelation>)Links.ToMany)[Groups.PredefinedExecutors];

		public PredefinedExecutorReference PredefinedExecutorReference => ActiveExecutorsLink.LinkReference as PredefinedExecutorReference;

		public ActiveActionsReference ActiveActionsReference => ActiveActionsLink.LinkReference as ActiveActionsReference;

		/// <summary>
		/// Read through the link's reference, whereas StorageActiveActions reads through the
		/// storage helper. GetActiveAction tries the storage route first and then this one.
		/// </summary>
		public ReferenceObjectCollection<ActiveActionReferenceObject> ActiveActions => ActiveActionsReference.Objects;

		public IEnumerable<ActiveActionReferenceObject> StorageActiveActions => this.GetStorageLinkedObjects<ActiveActionReferenceObject>(Relations.ActiveActions);

		public ValueTask<IEnumerable<ActiveActionReferenceObject>> GetStorageActiveActionsAsync(CancellationToken token = default)
			=> this.GetStorageLinkedObjectsAsync<ActiveActionReferenceObject>(Relations.ActiveActions, token);

		//Связь с действиями процесса
		//---------------------------

		public OneToManyLink ActionsLink => ((RelationManager<OneToManyRelation>)Links.ToMany)[Relations.Actions] as OneToManyLink;

		public ProcessActionsReference ActionsReference => ActionsLink.LinkReference as ProcessActionsReference;

		public ReferenceObjectCollection<ProcessActionReferenceObject> Actions => ActionsReference.Objects;

		//Parent Active Action
		//---------------------------

		public ActiveActionReferenceObject ParentActiveAction
		{
			get { return GetObject(Relations.ParentActiveAction) as ActiveActionReferenceObject; }
			set { SetLinkedObject(Relations.ParentActiveAction, value); }
		}

		public ActiveActionReferenceObject StorageParentActiveAction
		{
			get { return this.GetStorageLinkedObject<ActiveActionReferenceObject>(Relations.ParentActiveAction); }
			set { this.SetStorageLinkedObject(Relations.ParentActiveAction, value); }
		}

		//Comments
		//---------------------------

		public OneToManyTable CommentsLink => ((RelationManager<OneToManyRelation>)this.Links.ToMany)[Relations.Comments] as OneToManyTable;

		public ProcessCommentReference CommentsReference => this.CommentsLink.LinkReference as ProcessCommentReference;

		public ReferenceObjectCollection<ProcessCommentReferenceObject> Comments => this.CommentsReference.Objects;

		//-----------------------------------

		internal IProcessExtendedDataAdapter ExtendedDataAdapter
		{
			get
			{
				// Double-checked locking. The outer test avoids taking the lock on every read, and
				// the inner test stops two racing threads from each creating an adapter.
				// ClearExtendedDataAdapter sets the field back to null, so the next read builds a
				// fresh one.
				if (_extendedDataAdapter == null)
				{
					lock (_extendedDataAdapterSync)
					{
						if (_extendedDataAdapter == null)
						{
							_extendedDataAdapter = new ProcessExtendedDataAdapter(this);
						}
					}
				}
				return _extendedDataAdapter;
			}
		}

		/// <summary>
		/// Lets callers test for the adapter without creating it as a side effect.
		/// </summary>
		internal bool IsExtendedDataAdapterInitialized => _extendedDataAdapter != null;

		public override bool IsModified
		{
			// Pending adapter changes count only when the adapter exists; the comparison with true
			// treats a missing adapter as unmodified.
			get { return base.IsModified || _extendedDataAdapter?.IsModified == true; }
		}

		public override bool IsChanged
		{
			get { return IsModified || base.IsChanged; }
		}

		/// <summary>
		/// Like TaskSendMode, this creates the adapter on first access.
		/// </summary>
		public ProcessVariableCollection Variables => ExtendedDataAdapter.Variables;

		/// <summary>
		/// Returns a new array on each read, keeping only the linked objects of type
		/// PredefinedExecutorReferenceObject.
		/// </summary>
		public PredefinedExecutorReferenceObject[] PredefinedExecutors => GetObjects(Groups.PredefinedExecutors).OfType<PredefinedExecutorReferenceObject>().ToArray();

		/// <summary>
		/// Example: every stored active action is at an end state and one server task is
		/// registered, so this is true. With two tasks it is false.
		/// </summary>
		public bool CanFinish => this.ExistOnlyActiveEndObject && !this.ExistServerTasksExceptCurrent;

    protected bool ExistOnlyActiveEndObject
		{
			get
			{
        // Stops at the first active action whose state is missing or not an end state. With no
        // active actions, the result is true.
        var activeActions = StorageActiveActions;
        var isChildActive = false;
        foreach (var aa in activeActions)
        {
          var state = aa.TryGetState();
          if (state == null || !state.Class.IsEnd)
          {
            isChildActive = true;
            break;
          }
        }

        return !isChildActive;
      }
		}

    protected bool ExistServerTasksExceptCurrent
		{
			get
			{
				// Builds a new task manager on each read. A count of one still reads as no other
				// tasks.
				var connection = this.Reference.Connection;
				var workflowDispatcher = new ProcessServerTaskManager(connection);
				var innerTasks = workflowDispatcher.GetTasks(this.Guid);
				return innerTasks.Count > 1;
			}
		}

		#endregion

		//Методы изменения состояния/работы процесса
		//-----------------------------------

		public bool Start(RunProcessContextData data)
		{
			// Uses local time.
			return Start(data, DateTime.Now);
		}

		public bool Start(RunProcessContextData data, DateTime time)
		{
			// The license check comes before the null check, so even null data throws when the
			// license is missing.
			if (!Reference.Connection.HasLicense(Licensing.LicenseFunction.RunProcesses))
				throw new InvalidOperationException(SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.NoLicenseForRunProcessException);

			if (data == null)
				return false;

			// Result is whether the dispatcher accepted the run action, not whether the process
			// has started.
			var action = new RunProcessTaskAction(data);
			return WorkflowDispatcher.Register(Reference.Connection, action);
		}

		public bool Terminate(string comment = null)
		{
			// A non-administrator gets false, not an exception. The core call also collects parent
			// processes, since searchParents defaults to true.
			if (!CheckIsAdministrator())
				return false;

			return this.TerminateCore(comment);
		}

    public Task<bool> TerminateAsync(string comment = null, CancellationToken token = default)
    {
      if (!this.CheckIsAdministrator())
        return Task.FromResult(false);

      return this.TerminateCoreAsync(comment, searchParents: true, token: token);
    }

		/// <summary>
		/// Skips the administrator check and collects only this process and its descendants.
		/// </summary>
		internal bool TerminateWithChilds(string comment = null)
		{
			return this.TerminateCore(comment, searchParents: false);
		}

		internal Task<bool> TerminateWithChildsAsync(string comment = null, CancellationToken token = default)
		{
			return this.TerminateCoreAsync(comment, searchParents: false, token: token);
		}

		public bool Pause(bool byError)
		{
			if (!CheckIsAdministrator())
				return false;

			var connection = Reference.Connection;
			// byError marks the pause as caused by an error. A system connection queues the action
			// with RegisterSequence; any other connection uses Register.
			var action = new ProcessPauseAction(this) { IsErrored = byError };
			if (connection.IsSystem)
				return WorkflowDispatcher.RegisterSequence(connection, action);
			return WorkflowDispatcher.Register(connection, action);
		}

		public bool Pause() => Pause(false);

		public bool Resume()
		{
			if (!CheckIsAdministrator())
				return false;

			var connection = Reference.Connection;
			// Same dispatch choice as Pause.
			var action = new ProcessResumeAction(this);
			if (connection.IsSystem)
				return WorkflowDispatcher.RegisterSequence(connection, action);
			return WorkflowDispatcher.Register(connection, action);
		}

		internal bool Finish(StateContextData contextData)
		{
			// Has no administrator check and always goes through RegisterSequence, whatever the
			// connection.
			var action = new ProcessCompleteAction(new ProcessCompleteActionData(contextData));
			return WorkflowDispatcher.RegisterSequence(Reference.Connection, action);
		}

		//-----------------------------------

		public RunProcessActionReferenceObject GetRunAction()
		{
			// Searches the actions reference obtained for this process's Guid and takes at most
			// one object whose class equals RunProcessActionType. The result is null if nothing
			// matches or the match is not a RunProcessActionReferenceObject.
			var aReference = ProcessesReferencesStorage.GetActionsIfSystem(Reference.Connection, Guid);
			using (var filter = new Filter(aReference.ParameterGroup))
			{
				filter.Terms.AddTerm(aReference.ParameterGroup[SystemParameterType.Class], ComparisonOperator.Equal, aReference.Classes.RunProcessActionType);
				return aReference.Find(filter, 1).FirstOrDefault() as RunProcessActionReferenceObject;
			}
		}

		public ProcessReferenceObject GetParentProcess()
		{
			// The run action's parent must be a ProcessActionReferenceObject; its stored process
			// is the parent. A null at any step gives null.
			return (GetRunAction()?.Parent as ProcessActionReferenceObject)?.StorageProcess;
		}

		public ActiveActionReferenceObject GetActiveAction(Guid processActionGuid)
		{
			// An empty Guid never matches and returns null at once.
			if (processActionGuid == Guid.Empty)
				return null;

			var result = this.StorageActiveActions.FirstOrDefault(aa => aa.GetProcessActionGuid() == processActionGuid);
			if (result != null)
				return result;

			// On a storage miss the active-actions link is cleared, so that ActiveActions loads
			// the list again before the second search.
			ActiveActionsLink.Clear();
			return this.ActiveActions.AsList.FirstOrDefault(aa => aa.GetProcessActionGuid() == processActionGuid);
		}

		public async ValueTask<ActiveActionReferenceObject> GetActiveActionAsync(Guid processActionGuid, CancellationToken token = default)
		{
			if (processActionGuid == Guid.Empty)
				return null;

			// Same two-stage lookup as GetActiveAction, with both loads awaited.
			var storageObjects = await this.GetStorageActiveActionsAsync(token).ConfigureAwait(false);
			var result = storageObjects.FirstOrDefault(aa => aa.GetProcessActionGuid() == processActionGuid);
			if (result != null)
				return result;

			ActiveActionsLink.Clear();
			var links = await this.ActiveActions.GetObjectsAsync(token).ConfigureAwait(false);
			return links.OfType<ActiveActionReferenceObject>().FirstOrDefault(aa => aa.GetProcessActionGuid() == processActionGuid);
		}

  #region status methods

  /// <summary>
  /// True when the current status equals any argument. With no arguments it is false.
  /// </summary>
  protected virtual bool CheckState(params StatusTypes[] statuses)
		{
			return statuses.Any(s => StatusType == s);
		}

		//-----------------------------------

		private bool CheckIsAdministrator() => Reference.Connection.IsSystem || GetIsAdministratorCachedValue();

		//-----------------------------------

		public void Ignore(Guid activeAction, Guid solution) => CheckError(activeAction, ExceptionObject.ExitCodes.Ignore, solution);

		public void Ignore() => CheckError(ExceptionObject.ExitCodes.Ignore);

		//-----------------------------------

		public void Retry(Guid activeAction) => CheckError(activeAction, ExceptionObject.ExitCodes.Retry, Guid.Empty);

		public void Retry() => CheckError(ExceptionObject.ExitCodes.Retry);

		//-----------------------------------

		protected virtual void CheckError(Guid activeAction, ExceptionObject.ExitCodes exitCode, Guid solution)
		{
			if (!CheckIsAdministrator())
				return;

			if (!CheckState(StatusTypes.Errored, StatusTypes.Run))
				return;

			Dictionary<ActiveActionReferenceObject, ExceptionObject> activeExceptions;
			if (activeAction != Guid.Empty)
			{
				activeExceptions = new Dictionary<ActiveActionReferenceObject, ExceptionObject>();
				var pair = GetActiveException(activeAction);
				if (pair != null)
					activeExceptions.Add(pair.Value.Key, pair.Value.Value);
			}
			else
			{
				activeExceptions = GetActiveExceptions();
			}

			if (activeExceptions == null)
				return;

			var user = Reference.Connection.ClientView.GetUser();

			// An empty solution Guid becomes null rather than an array holding an empty Guid.
			var guids = solution == Guid.Empty ? null : new[] { solution };
			foreach (var item in activeExceptions)
			{
				var activeAction1 = item.Key;

				var data = activeAction1.GetData<ActiveActionExceptionData>();
				data.Exception.ExceptionType = string.Empty;
				// Passed by ref, so Exit below receives whatever object SaveData leaves in
				// activeAction1.
				ActiveActionManager.SaveData(ref activeAction1, data);

				item.Value.Exit(activeAction1, (int)exitCode, guids, user, null, null, null);
			}
		}

		protected virtual void CheckError(ExceptionObject.ExitCodes exitCode)
		{
			CheckError(Guid.Empty, exitCode, Guid.Empty);
		}

		#endregion

		#region store

		/// <summary>
		/// Drops the adapter, which discards its pending changes, and resets the administrator
		/// cache. A reload also clears a loaded procedure link; save, cancel and delete keep it.
		/// </summary>
		private void ClearCache(bool reloadStructure = true)
		{
			ClearExtendedDataAdapter();

			if (reloadStructure)
			{
				var linkInfo = ProcedureLink;
				if (linkInfo.IsLoaded)
					linkInfo.Clear();
			}

			_isAdministratorCachedValue = default;
		}

		protected override void OnReloadObject(bool throwOnError, bool lockObject)
		{
			// The base reload runs first, so the cleared caches are rebuilt from the reloaded
			// values on next access.
			base.OnReloadObject(throwOnError, lockObject);
			ClearCache();
		}

		protected override void OnReloadParameters()
		{
			base.OnReloadParameters();
			ClearCache();
		}

		protected override void OnSave(bool isAdded)
		{
			base.OnSave(isAdded);
			ClearCache(false);
		}

		protected override void OnCancelChanges(bool isAdded, ReferenceObject prototype)
		{
			base.OnCancelChanges(isAdded, prototype);
			ClearCache(false);
		}

		protected override void OnDelete()
		{
			base.OnDelete();
			ClearCache(false);
		}

		#endregion

		#region Методы для работы со свойствами процесса

		/// <summary>
		/// Finds process actions whose path through ActionsLink.LinkGroup equals this process, then
		/// merges their StorageMainResources with duplicates removed.
		/// </summary>
		public ReferenceObject[] GetMainResources()
		{
			var aReference = ProcessesReferencesStorage.GetActionsIfSystem(Reference.Connection, Guid);
			using (var filter = new Filter(aReference.ParameterGroup))
			{
				var term = new ReferenceObjectTerm(aReference.ParameterGroup)
				{
					Operator = ComparisonOperator.Equal,
					Value = this,
				};
				term.Path.AddGroup(ActionsLink.LinkGroup);
				filter.Terms.Add(term);
				return aReference.Find(filter).OfType<ProcessActionReferenceObject>().SelectMany(a => a.StorageMainResources).Distinct().ToArray();
			}
		}

		/// <summary>
		/// Fallback order: procedure administrators, then general process administrators, then
		/// system administrators. Example: if the procedure lists none and the general list has two
		/// users, those two are returned.
		/// </summary>
		public User[] GetAdministrators()
		{
			var administrators = GetProcedureAdministrators();
			if (administrators.Length != 0)
				return administrators;

			var connection = Reference.Connection;

			administrators = ProcessNativeManager.GetUsersAdministrators(connection);
			if (administrators.Length != 0)
				return administrators;

			return ProcessNativeManager.GetUsersSystemsAdministrators(connection);
		}

		public bool IsAdministrator(User user)
		{
			// Null is rejected rather than treated as a non-administrator.
			if (user == null)
				throw new ArgumentNullException(nameof(user));

			return GetAdministrators().Any(u => u == user);
		}

		public bool IsAdministrator()
		{
			var user = Reference.Connection.ClientView.GetUser();
			return IsAdministrator(user);
		}

		/// <summary>
		/// Hidden from property browsers.
		/// </summary>
		[Browsable(false)]
		public bool GetIsAdministratorCachedValue()
		{
			// Computed once and then served from the field until ClearCache. A false result is
			// cached too.
			var value = _isAdministratorCachedValue ?? default;
			if (!(_isAdministratorCachedValue is bool))
			{
				value = IsAdministrator();
				_isAdministratorCachedValue = value;
				return value;
			}
			return value;
		}

		User[] GetProcedureAdministrators()
		{
			// On a normal connection with the procedure not yet loaded, the load settings are
			// widened so that UsingRoles and the administrators relation arrive with the procedure
			// read below.
			if (!Reference.Connection.IsSystem && !ProcedureLink.IsLoaded)
			{
				var loadSettings = ProcedureLink.LinkReference.LoadSettings;
				ProcedureLoadSettings.FillMin(loadSettings);
				loadSettings.Add(ProcedureReferenceObject.FieldKeys.UsingRoles);
				loadSettings.CheckLink(ProcedureReferenceObject.RelationKeys.Administrators, false);
			}
			var procedure = StorageProcedure;
			if (procedure == null)
				return Array.Empty<User>();

			var data = new BusinessProcessContextData(this);
			// Administrators are read through an EventContext built with this process's context
			// data. Each entry is then expanded by GetUsers, and duplicates are removed.
			var users = new EventContext(procedure, data).GetToManyValue<UserReferenceObject>(procedure, ProcedureReferenceObject.RelationKeys.Administrators);
			var usingRoles = (bool)procedure.UsingRoles;
			return users
				.SelectMany(u => GetUsers(u, usingRoles))
				.Distinct()
				.ToArray();
		}

		public User[] GetExecutors()
		{
			// The filter keeps actions whose class inherits from UserStateProcessActionType and
			// whose path through ActionsLink.LinkGroup equals this process.
			var referenceObject = (ProcessActionsReference)ActionsLink.LinkReference;
			using (var filter = new Filter(referenceObject.ParameterGroup))
			{
				filter.Terms.AddTerm(referenceObject.ParameterGroup[SystemParameterType.Class], ComparisonOperator.IsInheritFrom, referenceObject.Classes.UserStateProcessActionType);
				var term = new ReferenceObjectTerm(referenceObject.ParameterGroup)
				{
					Operator = ComparisonOperator.Equal,
					Value = this,
				};
				term.Path.AddGroup(ActionsLink.LinkGroup);
				filter.Terms.Add(term);
				// Only user-state actions of this process are searched. The evretro and
				// executors without a user are dropped, and each user appears once.
				return referenceObject.Find(filter).OfType<UserStateProcessActionReferenceObject>()
					.SelectMany(a => a.Executors).Select(e => e.StorageUser).Where(e => e != null && e.Guid != User.EvreTro).Distinct().ToArray();
			}
		}

		public User GetUser(UserReferenceObject role)
		{
			// Null role gives null, and so does an empty user list.
			if (role == null)
				return null;

			var users = GetUsers(role, null);
			return users?.FirstOrDefault();
		}

		/// <summary>
		/// Without a procedure the list is empty. In debug mode every role maps to the owner from
		/// GetOwnerImplementation. Otherwise only a role that is a user and not a disconnected user
		/// maps to itself; any other role gives an empty list.
		/// </summary>
		public virtual List<User> GetUsers(UserReferenceObject role, object context)
		{
			var procedure = StorageProcedure;
			if (procedure == null)
				return new List<User>();

			if ((bool)procedure.IsDebugMode)
				return new List<User>(1) { GetOwner() };

			if (role != null && role.IsUser && !role.Class.IsDisconnectedUser)
				return new List<User>(1) { role as User };

			return new List<User>();
		}

		/// <summary>
		/// Returns null here; derived classes can supply an owner.
		/// </summary>
		protected virtual User GetOwnerImplementation() => null;

		public User GetOwner() => GetOwnerImplementation();

		#endregion

		//Методы для работы с активными действиями
		//-----------------------------------

		public ActiveActionReferenceObject AddActiveAction(ActiveActionReferenceObject activeAction)
		{
			ActiveActionReferenceObject result;
			// A change session is opened only if none is open. When the caller already has one,
			// the add joins it and nothing is committed here.
			bool beginChanges = !Changing;
			if (!Changing)
				BeginChanges(false);
			try
			{
				result = this.AddStorageLinkedObject(Relations.ActiveActions, activeAction) as ActiveActionReferenceObject;
				if (beginChanges)
					EndChanges();
			}
			catch
			{
				// Cancels only a session this method opened, then rethrows the original exception.
				if (beginChanges && Changing)
					CancelChanges();
				throw;
			}
			return result;
		}

		/// <summary>
		/// Adds without opening or closing a change session; the caller manages it.
		/// </summary>
		internal void AddStorageActiveAction(ActiveActionReferenceObject activeAction)
		{
			this.AddStorageLinkedObject(Relations.ActiveActions, activeAction);
		}

		internal void AddStorageActiveActions(ICollection<ActiveActionReferenceObject> activeActions)
		{
			this.AddStorageLinkedObjects(Relations.ActiveActions, activeActions);
		}

		public bool RemoveActiveAction(ActiveActionReferenceObject activeAction)
		{
			// Goes through RemoveLinkedObject, unlike the add methods, which use the storage
			// helper.
			return RemoveLinkedObject(Relations.ActiveActions, activeAction);
		}

		//-----------------------------------

		internal static ActiveActionReferenceObject GetRegisteredAction(StateContextData data)
		{
			var stateGuid = data.StateGuid;
			// First stored active action of the context's process whose step matches the state
			// Guid, or null.
			return data.Process.StorageActiveActions.FirstOrDefault(aa => aa.StepGuid.Value == stateGuid);
		}

		internal void OnActiveActionChangeStep(ActiveActionReferenceObject sender)
		{
			// Only a move that finishes at a state is reported. Every other active action of the
			// process is notified, but not the sender itself.
			if (sender.ActiveStepType != ActiveActionReferenceObject.StepTypes.State)
				return;

			// ToArray takes a snapshot before any handler runs, so the loop does not evaluate the
			// lazy Except while active actions react.
			foreach (var aa in StorageActiveActions.Except(new[] { sender }).ToArray())
				aa.OnProcessActiveActionStepChange(sender);
		}

		//-----------------------------------

		protected KeyValuePair<ActiveActionReferenceObject, ExceptionObject>? GetActiveException(Guid activeActionGuid)
		{
			// Null when no stored active action has that Guid or its state is not an
			// ExceptionObject.
			var ao = StorageActiveActions.FirstOrDefault(aa => aa.Guid == activeActionGuid);
			ExceptionObject exception;
			if (ao == null || (exception = ao.TryGetState() as ExceptionObject) == null)
				return null;

			return new KeyValuePair<ActiveActionReferenceObject, ExceptionObject>(ao, exception);
		}

		public Dictionary<ActiveActionReferenceObject, ExceptionObject> GetActiveExceptions() => GetActiveExceptions(true);

		/// <summary>
		/// With onlyDifferentExceptions, an errored action is kept only if its exception data holds
		/// a ProcessActionContextData whose ActiveActionGuid has not been seen; other errored
		/// actions are skipped. Example: three errored actions with context Guids A, A and B give
		/// two entries, the first A and the B.
		/// </summary>
		public Dictionary<ActiveActionReferenceObject, ExceptionObject> GetActiveExceptions(bool onlyDifferentExceptions)
		{
			var activeExceptions = new HashSet<Guid>();
			var result = new Dictionary<ActiveActionReferenceObject, ExceptionObject>();
			foreach (ActiveActionReferenceObject activeAction in StorageActiveActions)
			{
				ExceptionObject stateExceptionObject = activeAction.TryGetState() as ExceptionObject;
				if (stateExceptionObject != null)
				{
					bool addAction = false;
					if (onlyDifferentExceptions)
					{
						ActiveActionExceptionData aaData = activeAction.GetData<ActiveActionExceptionData>();
						if (aaData.Data is ProcessActionContextData aaContextData)
						{
							var th = aaContextData.ActiveActionGuid;
							if (activeExceptions.Add(th))
								addAction = true;
						}
					}
					else
					{
						addAction = true;
					}

					if (addAction)
						result.Add(activeAction, stateExceptionObject);
				}
			}
			return result;
		}

		/// <summary>
		/// Collects every errored action, without the per-Guid deduplication, whose exception
		/// context points at the given active action Guid.
		/// </summary>
		public HashSet<ActiveActionReferenceObject> GetActiveExceptions(Guid activeActionGuid)
		{
			var result = new HashSet<ActiveActionReferenceObject>();
			foreach (var item in GetActiveExceptions(false))
			{
				if (result.Contains(item.Key))
					continue;

				ActiveActionExceptionData data = item.Key.GetData<ActiveActionExceptionData>();
				if (data.Data is ProcessActionContextData aaContextData && aaContextData.ActiveActionGuid == activeActionGuid)
					result.Add(item.Key);
			}

			return result;
		}

		//-----------------------------------

		internal void UpdateStatusForActiveExceptions()
		{
			// Exceptions are gathered before the lock is taken. Under the per-process lock, none
			// means Run and any means Errored, and nothing is written when the status already
			// matches.
			var activeExceptions = GetActiveExceptions();

			lock (ProcessStateLocker.GetLockObject(this))
			{
				var status = activeExceptions.Count == 0 ? StatusTypes.Run : StatusTypes.Errored;

				if (StatusType == status)
					return;

				this.Modify(p => { p.StatusType = status; });
			}
		}

		#region overrides

		protected override void OnBeginChanges(bool isAdded)
		{
			base.OnBeginChanges(isAdded);
			// Only an existing record's adapter is put into change mode, and only if it was
			// already created.
			if (!isAdded)
			{
				_extendedDataAdapter?.BeginChanges();
			}
		}

		protected override bool OnApplyingChanges(bool endChanges)
		{
			// The adapter applies its changes before the base apply runs.
			_extendedDataAdapter?.ApplyChanges(endChanges);
			return base.OnApplyingChanges(endChanges);
		}

		#endregion

		#region Внутренние вспомогательные методы

		internal void ClearExtendedDataAdapter()
		{
			// Pending adapter changes are cancelled before the reference is dropped, so the next
			// access starts from stored data.
			_extendedDataAdapter?.CancelChanges();
			_extendedDataAdapter = null;
		}

		/// <summary>
		/// Path: this process's ParentActiveAction relation, then that group's ActiveActions
		/// relation, ending at Guid. A match is a process whose parent active action belongs to
		/// this process, that is, a child process.
		/// </summary>
		private Filter GetChildFilter()
		{
			var pg = base.Reference.ParameterGroup;
			var rp = new ReferencePath(pg.ReferenceInfo);

			var childGroup = pg.FindRelation(Relations.ParentActiveAction);
			rp.AddGroup(childGroup);
			childGroup = childGroup.SlaveGroup.FindRelation(Relations.ActiveActions);
			rp.AddGroup(childGroup);

			var result = new Filter(pg);
			// The clone is taken before the Guid parameter is appended, so this IsNotNull term
			// keeps the group-only path while the equality term gets the full one.
			result.Terms.Add(new ReferenceObjectTerm(pg) { Path = rp.Clone(), Operator = ComparisonOperator.IsNotNull });

			var parameter = pg.Parameters.Find(SystemParameterType.Guid);
			rp.AddParameter(parameter);

			var term = new ReferenceObjectTerm(pg) { Path = rp, Operator = ComparisonOperator.Equal, Value = Guid };
			result.Terms.Add(term);
			return result;
		}

		/// <summary>
		/// Reverse of GetChildFilter: ActiveActions, then ParentActiveAction, ending at Guid equal
		/// to this process. It matches processes owning an active action that is this process's
		/// parent.
		/// </summary>
		private Filter GetParentFilter()
		{
			var pg = base.Reference.ParameterGroup;
			var rp = new ReferencePath(pg.ReferenceInfo);
			var parentGroup = pg.FindRelation(Relations.ActiveActions);
			rp.AddGroup(parentGroup);
			parentGroup = parentGroup.SlaveGroup.FindRelation(Relations.ParentActiveAction);
			rp.AddGroup(parentGroup);

			var result = new Filter(pg);
			result.Terms.Add(new ReferenceObjectTerm(pg) { Path = rp.Clone(), Operator = ComparisonOperator.IsNotNull });

			var parameter = pg.Parameters.Find(SystemParameterType.Guid);
			rp.AddParameter(parameter);

			var term = new ReferenceObjectTerm(pg) { Path = rp, Operator = ComparisonOperator.Equal, Value = Guid };
			result.Terms.Add(term);
			return result;
		}

		internal bool TerminateCore(string commentText, Guid? userGuid = null, bool searchParents = true)
		{
			var connection = this.Reference.Connection;
			var usedProcesses = new HashSet<Guid>();
			var processes = new List<ProcessReferenceObject>();

			// The list comes back with descendants ahead of their ancestors; see Find.
			this.Find(processes, usedProcesses, searchParents);

			// One comment, authored by userGuid or else the current user, is shared by every
			// terminate action.
			var comment = new CommentInfo(userGuid ?? connection.ClientView.GetUser().Guid, commentText, true);

			foreach (var p in processes)
			{
				var action = new ProcessTerminateAction(p, comment);
				if (!connection.IsSystem)
				{
					// A refused registration throws at once. Actions already registered for
					// earlier processes in the list stay registered.
					if (!WorkflowDispatcher.Register(connection, action))
						throw new InvalidOperationException(SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.FailedToAbortEntireChainOfBusinessProcessesText);
					continue;
				}

				if (!WorkflowDispatcher.RegisterSequence(connection, action))
					throw new InvalidOperationException(SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.FailedToAbortEntireChainOfBusinessProcessesText);
			}
			return true;
		}

		/// <summary>
		/// Async mirror of TerminateCore, with the same order, the same comment and the same
		/// throw-on-refusal.
		/// </summary>
		internal async Task<bool> TerminateCoreAsync(string commentText, Guid? userGuid = null, bool searchParents = true, CancellationToken token = default)
		{
			var connection = this.Reference.Connection;
			var usedProcesses = new HashSet<Guid>();
			var processes = new List<ProcessReferenceObject>();

			await this.FindAsync(processes, usedProcesses, searchParents, token).ConfigureAwait(false);

			var comment = new CommentInfo(userGuid ??
				(await connection.ClientView.GetUserAsync(token).ConfigureAwait(false)).Guid, commentText, true);

			foreach (var p in processes)
			{
				var action = new ProcessTerminateAction(p, comment);
				if (!connection.IsSystem)
				{
					if (!await WorkflowDispatcher.RegisterAsync(connection, action, token: token).ConfigureAwait(false))
						throw new InvalidOperationException(SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.FailedToAbortEntireChainOfBusinessProcessesText);
					continue;
				}

				if (!await WorkflowDispatcher.RegisterSequenceAsync(connection, action, token: token).ConfigureAwait(false))
					throw new InvalidOperationException(SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.FailedToAbortEntireChainOfBusinessProcessesText);
			}
			return true;
		}

		private void Find(List<ProcessReferenceObject> processes, HashSet<Guid> usedProcesses, bool searchParents)
		{
			// The visited set stops cycles and repeat visits. A process already seen adds nothing.
			if (!usedProcesses.Add(Guid))
				return;

			using (var childFilter = GetChildFilter())
			{
				// Children are handled before this process is added. Example: A is parent of B,
				// and B of C; Find on B with searchParents gives [C, B, A]. Without searchParents
				// it gives [C, B].
				foreach (var aa in Reference.Find(childFilter).OfType<ProcessReferenceObject>())
				{
					aa.Find(processes, usedProcesses, searchParents);
				}
				processes.Add(this);

				// Checked after the add, so with false only this process and its descendants are
				// collected.
				if (!searchParents)
					return;

				using (var parentFilter = GetParentFilter())
				{
					foreach (var aa in Reference.Find(parentFilter).OfType<ProcessReferenceObject>())
					{
						aa.Find(processes, usedProcesses, searchParents);
					}
				}
			}
		}

		/// <summary>
		/// Each child and parent is awaited one at a time, so the order matches the synchronous
		/// Find.
		/// </summary>
		private async ValueTask FindAsync(List<ProcessReferenceObject> processes, HashSet<Guid> usedProcesses, bool searchParents, CancellationToken token)
		{
			if (!usedProcesses.Add(Guid))
				return;

			using (var childFilter = GetChildFilter())
			{
				var childObjects = await Reference.FindAsync(childFilter, token: token).ConfigureAwait(false);
				foreach (var aa in childObjects.OfType<ProcessReferenceObject>())
				{
					await aa.FindAsync(processes, usedProcesses, searchParents, token).ConfigureAwait(false);
				}
				processes.Add(this);

				if (!searchParents)
					return;

				using (var parentFilter = GetParentFilter())
				{
					var parentObjects = await Reference.FindAsync(parentFilter, token: token).ConfigureAwait(false);
					foreach (var aa in parentObjects.OfType<ProcessReferenceObject>())
					{
						await aa.FindAsync(processes, usedProcesses, searchParents, token).ConfigureAwait(false);
					}
				}
			}
		}

		#endregion

		#region ObsoleteMethods

		[Obsolete("Use Procedure.GetHandlers")]
		public IEnumerable<ProcessEventHandlerCollection> GetEventHandlers(ReferenceObject referenceObject)
		{
			// Forwards to the procedure's adapter via StorageProcedure.
			return StorageProcedure.ExtendedDataAdapter.GetHandlers(referenceObject);
		}

		[Obsolete("Use Procedure.GetHandlers")]
		public ProcessEventHandlerCollection GetEventHandlers(ReferenceObject referenceObject, ProcessEvent @event)
		{
			return StorageProcedure.ExtendedDataAdapter.GetHandlers(referenceObject, @event);
		}

		[Obsolete("Unused")]
		public virtual bool CanChangeState(int state) => false;

	  [Obsolete("Unused")]
	  public bool ChangeState(int newState)
	  {
			return false;
	  }

    #endregion
  }
}
