/*
 * Stores one active action of a process: its current step (state, transition or procedure,
 * identified by a GUID and a step type) and its serialized XML data. GetData reads the Data field
 * into an ActiveActionData object, and SaveData serializes one back, opening and committing its
 * own change scope when the caller has none open. Status is worked out from that data, the owning
 * process and the process's other active actions. GoTransitions takes the branches open from the
 * current state, splits the action into one copy per branch through Branch under the process lock,
 * and registers one task per copy with the workflow dispatcher. An administrator flag is cached
 * per instance and reset on save, cancel, delete and reload.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Processes.Dispatching;
using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Objects.Exceptions.SystemExceptions;
using SelroLia.DOCs.Model.Processes.Resources.Strings;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.ActiveAction
{
	public class ActiveActionReferenceObject : SpecialReferenceObject<ActiveActionsReference>
	{
		#region Fields

		/// <summary>
		/// GUID keys passed to the indexer this[...] to get each typed parameter of the object.
		/// </summary>
		public class FieldKeys
		{
			public static readonly Guid Name = new Guid( "60f68ed7-0f6e-4ff2-ab2a-1823f1bbd969" );
			public static readonly Guid StepGuid = new Guid( "a3c276dc-ca53-4ada-9e36-fb2c49efe8ae" );
			public static readonly Guid StepType = new Guid( "eab01314-daa2-44aa-a199-4f612f4f2490" );
			public static readonly Guid Data = new Guid( "2a1423cd-3a82-4f7d-8c53-0576c136f55d" );
			public static readonly Guid DataType = new Guid( "c742a1ed-8c01-44ff-945a-4b87e59b2e5c" );
		}

		#endregion

		internal ActiveActionReferenceObject( ActiveActionsReference reference )
			: base( reference )
		{
		}

		#region Properties

		/// <summary>
		/// Возвращает значение типизированного поля "Класс".
		/// </summary>
		public new ActiveActionType Class
		{
			// Hard cast, so an object whose base class is not an ActiveActionType throws
			// InvalidCastException here.
			get { return (ActiveActionType)base.Class; }
		}

		public StringParameter Name
		{
			get { return (StringParameter)this[FieldKeys.Name]; }
		}

		public GuidParameter StepGuid
		{
			get { return (GuidParameter)this[FieldKeys.StepGuid]; }
		}

		public StringParameter Data
		{
			get { return (StringParameter)this[FieldKeys.Data]; }
		}

		public StringParameter DataType
		{
			get { return (StringParameter)this[FieldKeys.DataType]; }
		}

		public Int32Parameter StepType
		{
			get { return (Int32Parameter)this[FieldKeys.StepType]; }
		}

		/// <summary>
		/// Casts the stored Int32 straight to the enum without a range check, so a stored value
		/// outside 0–2 comes back as an unnamed StepTypes value.
		/// </summary>
		public StepTypes ActiveStepType
		{
			get { return (StepTypes)StepType.Value; }
			set { StepType.Value = (int)value; }
		}

		#endregion

		#region Properties - Связи и выборки

		public ProcessReferenceObject Process
		{
			get { return GetObject( ProcessReferenceObject.Relations.ActiveActions ) as ProcessReferenceObject; }
			set { SetLinkedObject( ProcessReferenceObject.Relations.ActiveActions, value ); }
		}

		public ProcessReferenceObject StorageProcess
		{
			get { return this.GetStorageLinkedObject<ProcessReferenceObject>( ProcessReferenceObject.Relations.ActiveActions ); }
			set { this.SetStorageLinkedObject( ProcessReferenceObject.Relations.ActiveActions, value ); }
		}

		public ValueTask<ProcessReferenceObject> GetStorageProcessAsync( CancellationToken token = default( CancellationToken ) )
		{
			return this.GetStorageLinkedObjectAsync<ProcessReferenceObject>( ProcessReferenceObject.Relations.ActiveActions, token );
		}

		#endregion

		#region Свойства

		/// <summary>
		/// Bit values: Run = 1, Paused = 2, Completed = 4, and Errored = 2 | 4 = 6, so Errored is a
		/// combination and not a bit of its own.
		/// </summary>
		public enum StatusTypes
		{
			Run = 1 << 0,
			Paused = 1 << 1,
			Completed = 1 << 2,
			Errored = Paused | Completed
		}

		public enum StepTypes
		{
			State = 0,
			Transition = 1,
			Procedure = 2
		}

		public StatusTypes Status
		{
			// Checks run in this order: a State step whose data is not executing is Completed;
			// then suspended data is Paused; then an errored process with a matching exception
			// record is Errored; anything else is Run.
			get
			{
				var data = GetData();
				if( ActiveStepType == StepTypes.State && !data.IsStateExecuting )
					return StatusTypes.Completed;

				if( data.Suspended )
					return StatusTypes.Paused;

				var storageProcess = StorageProcess;
				if( storageProcess?.StatusType == ProcessReferenceObject.StatusTypes.Errored )
				{
					// The step and action identifiers are captured before the query, so the lambda
					// compares the other actions against this action's values.
					var stepGuid = StepGuid.Value;
					var stepType = ActiveStepType;
					var processActionGuid = data.ActionGuid;

					// Reading Status changes the process's ActiveActionsLink whenever the process
					// is in the Errored status, before its stored active actions are enumerated.
					storageProcess.ActiveActionsLink.Clear();
					
					// Errored needs another action of the same process whose data is
					// ActiveActionExceptionData wrapping a ProcessActionContextData with the same
					// ProcessActionGuid, and whose referenced action points at the same step type
					// and step GUID.
					if( storageProcess.StorageActiveActions
						.Where( aa => aa != this )
						.Any( aa =>
						{
							if( !( aa.GetData() is ActiveActionExceptionData actionData ) )
								return false;

							if( !( actionData.Data is ProcessActionContextData contextData ) || contextData.ProcessActionGuid != processActionGuid )
								return false;

							var activeAction = contextData.ActiveAction;
							return activeAction?.ActiveStepType == stepType && activeAction.StepGuid.Value == stepGuid;
						}) )
					{
						return StatusTypes.Errored;
					}
				}

				return StatusTypes.Run;
			}
		}

		#endregion

		#region Методы

		#region TryGetTransition, TryGetState

		/// <summary>
		/// Both lookups return null when the step type differs, when there is no storage process or
		/// procedure, or when the find call itself returns null.
		/// </summary>
		public BranchObject TryGetTransition() => TryGetStep<BranchObject>( StepTypes.Transition, p => p.FindBranch( StepGuid.Value ) );

		public StateObject TryGetState() => TryGetStep<StateObject>( StepTypes.State, p => p.FindState( StepGuid.Value ) );

		T TryGetStep<T>( StepTypes stepType, Func<ProcedureReferenceObject, T> findFunc )
			where T : ReferenceObject
		{
			if( ActiveStepType != stepType )
				return null;

			var process = StorageProcess?.StorageProcedure;
			return process == null ? null : findFunc( process );
		}

		#endregion

		#region Branch

		/// <summary>
		/// A null action gives a null list rather than an empty one.
		/// </summary>
		public static IReadOnlyList<ActiveActionReferenceObject> Branch( ActiveActionReferenceObject activeAction, int count = 2 )
		{
			return activeAction == null ? null : BranchImplementation( activeAction, count );
		}

		protected static IReadOnlyList<ActiveActionReferenceObject> BranchImplementation( ActiveActionReferenceObject activeAction, int count )
		{
			// With count 1 or less the original is returned alone, with no lock taken and no
			// objects created.
			if( count <= 1 )
				return new[] { activeAction };

			// The original is always first in the list. For count 3 the list is the original plus
			// two new objects, each created, filled by Copy and committed through TryEndChanges.
			var result = new List<ActiveActionReferenceObject>( count ) { activeAction };
			var process = activeAction.StorageProcess;

			// Creating the copies and clearing the process link happen under the process's state
			// lock, so they are serialized with other code that takes the same lock object.
			lock( ProcessStateLocker.GetLockObject( process ) )
			{
				for( int i = 0; i < count - 1; i++ )
				{
					var newActiveAction = activeAction.Reference.CreateReferenceObject();
					newActiveAction.TryEndChanges( aa => newActiveAction.Copy( activeAction ) );
					result.Add( newActiveAction );
				}

				process.ActiveActionsLink.Clear();
			}

			return result;
		}

		/// <summary>
		/// Copies the storage process link, step GUID, step type and raw Data XML from the source
		/// action into this new object.
		/// </summary>
		protected void Copy( ActiveActionReferenceObject action )
		{
			StorageProcess = action.StorageProcess;
			StepGuid.Value = action.StepGuid;
			StepType.Value = action.StepType;
			Data.Value = action.Data;
		}
		
		public IReadOnlyList<ActiveActionReferenceObject> Branch( int count = 2 )
		{
			return BranchImplementation( this, count );
		}

		#endregion

		#region Работа с данными

		/// <summary>
		/// Returns false for null data. Serialization errors are registered and come back as an
		/// empty string, which counts as failure and cancels a local change scope. Any other
		/// exception cancels a local scope that is still open and is rethrown.
		/// </summary>
		internal bool SaveDataImplementation( ActiveActionData data, bool isLocalChanges )
		{
			if( data == null )
				return false;

			bool success = false;
			try
			{
				string xml = SaveDataImplementationXml( data );

				if( !string.IsNullOrEmpty( xml ) )
				{
					Data.Value = xml;
					// The runtime type name is stored alongside the XML so that
					// GetDataImplementation can create the same type when reading.
					DataType.Value = data.GetType().GetTypeName();
					success = true;

					if( isLocalChanges )
						EndChanges();
				}
				else
				{
					if( isLocalChanges )
						CancelChanges();
				}
			}
			catch
			{
				if( isLocalChanges && Changing )
					CancelChanges();
				throw;
			}

			return success;
		}

		public bool SaveData<T>( T data )
			where T : ActiveActionData
		{
			// A change scope is opened only if none is open. Otherwise the values are written into
			// the caller's scope and left for the caller to commit.
			var local = !Changing;
			if( local )
				BeginChanges( false );

			return SaveDataImplementation( data, local );
		}

		/// <summary>
		/// Возвращает данные активного действия.
		/// </summary>
		/// <returns>Данные, прочитанные из поля, или новые данные, если поле не заполнено.</returns>
		public ActiveActionData GetData()
		{
			return GetData<ActiveActionData>();
		}

		public T GetData<T>()
			where T : ActiveActionData
		{
			// When the stored data is missing, unreadable or not a T, a fresh empty T takes its
			// place. That replacement is not saved until SaveData is called, and in every case the
			// result is bound to this action.
			var data = GetDataImplementation() as T;
			if( data == null )
				data = CreateData<T>();

			data.SetActiveAction( this );

			return data;
		}

		T CreateData<T>()
			where T : ActiveActionData
		{
			// T must have a public constructor that takes the connection, or Activator throws.
			return (T)Activator.CreateInstance( typeof( T ), Reference.Connection );
		}

		ActiveActionData GetDataImplementation()
		{
			return GetDataImplementation( Data.Value, DataType.Value );
		}

		ActiveActionData GetDataImplementation( string xml, string type )
		{
			// An empty field gives null, which GetData turns into fresh data.
			if( string.IsNullOrEmpty( xml ) )
				return null;

			try
			{
				// Removes each space-delimited token that ends in type="ObjectInfoEx", together
				// with its surrounding whitespace, and leaves a single space. For example, '
				// a:type="ObjectInfoEx" ' becomes ' '.
				if( xml.Contains( "type=\"ObjectInfoEx\"" ) )
					xml = Regex.Replace( xml, string.Format( @"\s[\S]*{0}\s", "type=\"ObjectInfoEx\"" ), @" " );

				// Renames the type to ExitUserStateContextData and replaces every UserGuid=" in
				// the whole string with ExecutorGuid=", not only the one in that element.
				if( xml.Contains( "type=\"ExitAgreementStateContextData\"" ) )
				{
					xml = xml.Replace( "type=\"ExitAgreementStateContextData\"", "type=\"ExitUserStateContextData\"" );
					xml = xml.Replace( "UserGuid=\"", "ExecutorGuid=\"" );
				}

				Type dataType = null;
				// Resolves the stored type name case-insensitively and without throwing. Any
				// exception still leaves dataType null, so the XML root is used instead.
				if( !string.IsNullOrEmpty( type ) )
				{
					try
					{
						dataType = Type.GetType( type, false, true );
					}
					catch
					{
						dataType = null;
					}
				}
				if( dataType == null )
					dataType = XmlSerializerManager.GetType( XmlHelper.GetOuterXmlDataTypeName( xml ) ) ?? XmlHelper.GetOuterXmlDataType<ActiveActionData>(xml);
				var instance = (ActiveActionData)Activator.CreateInstance( dataType, Reference.Connection );
				DataAdapterXmlHelper.Read( xml, instance );
				return instance;
			}
			catch( Exception ex )
			{
				ExceptionManager.RegisterException( ex );
				return null;
			}
		}

		/// <summary>
		/// Возвращает идентификатор действия (атрибут ActionGuid) из сохранённых данных.
		/// </summary>
		/// <returns>Идентификатор действия или Guid.Empty, если его не удалось прочитать.</returns>
		public Guid GetProcessActionGuid()
		{
			// Reads only the ActionGuid attribute of the first element and does not deserialize
			// the whole data object.
			var xml = Data.Value;
			if( string.IsNullOrEmpty( xml ) )
				return Guid.Empty;

			try
			{
				using( var textReader = new StringReader( xml ) )
				using( var xmlReader = XmlReader.Create( textReader, XmlHelper.CreateReaderSettings() ) )
				{
					while( xmlReader.NodeType != XmlNodeType.Element )
						xmlReader.Read();
					return xmlReader.GetGuidAttribute( "ActionGuid" );
				}
			}
			catch( Exception ex )
			{
				ExceptionManager.RegisterException( ex );
				return Guid.Empty;
			}
		}

		/// <summary>
		/// An empty string is the failure signal that SaveDataImplementation checks for.
		/// </summary>
		static string SaveDataImplementationXml( ActiveActionData data )
		{
			try
			{
				return XmlSerializerManager.Serialize( data, data.GetType(), data.Connection );
			}
			catch( Exception ex )
			{
				ExceptionManager.RegisterException( ex );
				return string.Empty;
			}
		}

		#endregion

		public void ChangeStepTypeToState( Guid state ) => ChangeStepType( state, StepTypes.State );

		public void ChangeStepTypeToBranch( Guid branch ) => ChangeStepType( branch, StepTypes.Transition );

		/// <summary>
		/// Uses the same local change-scope pattern as SaveData. The process is notified only after
		/// the writes succeed, and when the caller owns the scope the notice comes before the
		/// caller commits.
		/// </summary>
		void ChangeStepType( Guid guid, StepTypes stepType )
		{
			bool local = !Changing;
			if( local )
				BeginChanges( false );

			try
			{
				StepGuid.Value = guid;
				ActiveStepType = stepType;

				if( local )
					EndChanges();
			}
			catch
			{
				if( local && Changing )
					CancelChanges();
				throw;
			}

			OnActiveActionChangeStep( this );
		}

		/// <summary>
		/// Null means not yet computed, and ClearCache resets it to null.
		/// </summary>
		bool? _isAdministratorCachedValue;

		[Browsable( false )]
		public bool GetIsAdministratorCachedValue()
		{
			// The ?? false value is used only when the cache already has a value. Otherwise
			// IsAdministrator is called once and its result is stored.
			var isAdministrator = _isAdministratorCachedValue ?? false;
			if( !_isAdministratorCachedValue.HasValue )
			{
				isAdministrator = IsAdministrator();
				_isAdministratorCachedValue = isAdministrator;
				return isAdministrator;
			}
			return isAdministrator;
		}

		public bool IsAdministrator()
		{
			// Without a storage process the answer is always false.
			var process = StorageProcess;
			if( process == null )
				return false;

			// For a work state, the state's administrators are read through an event context and
			// expanded into users by the process, using roles when AdministratorsUsingRoles is
			// set. The current user is checked against that set only if it is non-empty.
			if( TryGetState() is WorkObject state )
			{
				var stateContextData = new StateContextData( state, this );
				var context = new EventContext( state, stateContextData );
				var administrators = context.GetToManyValue<UserReferenceObject>( state, WorkObject.Relations.Administrators );
				var administratorsUsingRoles = (bool)state.AdministratorsUsingRoles;
				var resultUsers = administrators
					.SelectMany( u => process.GetUsers( u, administratorsUsingRoles ) )
					.ToHashSet();

				if( resultUsers.Count > 0 )
				{
					var currentUser = Reference.Connection.ClientView.GetUser();

					return resultUsers.Any( u => u == currentUser );
				}
			}

			// Other step types, and work states that resolve to no users, fall back to the
			// process's cached administrator flag.
			return process.GetIsAdministratorCachedValue();
		}

		public IReadOnlyCollection<User> GetAdministrators()
		{		
			// Resolves administrators the same way as IsAdministrator, returning the state-level
			// set when it is non-empty and the process's administrators otherwise. With no process
			// the result is an empty array.
			var process = StorageProcess;
			if( process == null )
				return Array.Empty<User>();

			if( TryGetState() is WorkObject state )
			{
				var stateContextData = new StateContextData( state, this );
				var context = new EventContext( state, stateContextData );
				var administrators = context.GetToManyValue<UserReferenceObject>( state, WorkObject.Relations.Administrators );
				var administratorsUsingRoles = (bool)state.AdministratorsUsingRoles;
				var resultUsers = administrators
					.SelectMany( u => process.GetUsers( u, administratorsUsingRoles ) )
					.ToHashSet();

				if( resultUsers.Count > 0 )
				{
					return resultUsers;
				}
			}
			return process.GetAdministrators();
		}

		/// <summary>
		/// Переопределяет метод <see cref="DatabaseObject.OnCancelChanges">OnCancelChanges</see>.
		/// </summary>
		/// <param name="isAdded"></param>
		/// <param name="prototype">Клон последнего сохраненного состояния объекта.</param>
		protected override void OnCancelChanges( bool isAdded, ReferenceObject prototype )
		{
			base.OnCancelChanges( isAdded, prototype );
			ClearCache( false );
		}

		/// <summary>
		/// Переопределяет метод <see cref="DatabaseObject.OnDelete">OnDelete</see>.
		/// </summary>
		protected override void OnDelete()
		{
			base.OnDelete();

			ClearCache( false );
		}

		/// <summary>
		/// Сохраняет объект в базе данных.
		/// </summary>
		/// <param name="isAdded">Признак того, что этот объект был ранее уже сохранен.</param>
		protected override void OnSave( bool isAdded )
		{
			base.OnSave( isAdded );
			ClearCache( false );
		}

		/// <summary>
		/// Обновляет объект на основе данных из базы данных.
		/// </summary>
		protected override void OnReloadParameters()
		{
			base.OnReloadParameters();
			ClearCache( true );
		}

		/// <summary>
		/// Обновляет объект на основе данных из базы данных.
		/// </summary>
		/// <param name="throwOnError">Признак того, что если объект удален, то исключение должно быть выброшено.</param>
		/// <param name="lockObject">Признак того, что объект должен быть заблокирован.</param>
		protected override void OnReloadObject( bool throwOnError, bool lockObject )
		{
			base.OnReloadObject( throwOnError, lockObject );
			ClearCache( true );
		}

		/// <summary>
		/// Resets only the administrator cache, so the next GetIsAdministratorCachedValue call
		/// recomputes it.
		/// </summary>
		void ClearCache( bool reloadStructure = true )
		{
			_isAdministratorCachedValue = null;
		}

		/// <summary>
		/// Locks on the process together with the StepGuid field key while the process reacts to
		/// the step change.
		/// </summary>
		static void OnActiveActionChangeStep( ActiveActionReferenceObject sender )
		{
			var storageProcess = sender.StorageProcess;
			lock( ProcessStateLocker.GetLockObject( storageProcess, FieldKeys.StepGuid ) )
				storageProcess.OnActiveActionChangeStep( sender );
		}

		/// <summary>
		/// Passes a sibling's step change to this action's current state, and only when this action
		/// is at a state step.
		/// </summary>
		internal void OnProcessActiveActionStepChange( ActiveActionReferenceObject sender )
		{
			var state = TryGetState();
			state?.OnActiveActionStepChange( sender, this );
		}

		public void SetObjects( IEnumerable<ObjectInfo> objects )
		{
			// A null sequence just clears the object list. The list is then saved through
			// SaveData.
			var data = GetData();
			data.ObjectsList.Clear();
			if( objects != null )
				data.ObjectsList.AddRange( objects );
			SaveData( data );
		}

		#region GoTransitions

		/// <summary>
		/// Переводит процесс в одно из следующих состояний, если условия перехода удволетворяются.
		/// Условия перехода проверяются с помощью функций, указанных на связях <see cref="BranchObject.Relations.Condition">перехода</see> 
		/// </summary>
		/// <param name="data">Данные контекста выхода из состояния.</param>
		public bool GoTransitions( ExitStateContextData data )
		{
			if( data == null )
				throw new ArgumentNullException( nameof( data ) );

			return GoTransitions( data, data.TransitionGuids );
		}

		/// <summary>
		/// Переводит процесс в одно из следующих состояний, если условия перехода удволетворяются.
		/// Условия перехода проверяются с помощью функций, указанных на связях <see cref="BranchObject.Relations.Condition">перехода</see> 
		/// </summary>
		/// <param name="data">Данные контекста выхода из состояния.</param>
		/// <param name="transition">Идентификатор перехода.</param>
		public bool GoTransitions( ExitStateContextData data, Guid transition )
		{
			// Guid.Empty means no filter, so every available branch is eligible.
			var transitions = transition == Guid.Empty ? null : new Guid[] { transition };
			return GoTransitions( data, transitions );
		}

		/// <summary>
		/// Переводит процесс в одно из следующих состояний, если условия перехода удволетворяются.
		/// Условия перехода проверяются с помощью функций, указанных на связях <see cref="BranchObject.Relations.Condition">перехода</see> 
		/// </summary>
		/// <param name="data">Данные контекста выхода из состояния.</param>
		/// <param name="transitions">Идентификаторы переходов.</param>
		public bool GoTransitions( ExitStateContextData data, IEnumerable<Guid> transitions )
		{
			if( data == null )
				throw new ArgumentNullException( nameof( data ) );

			var process = data.Process;
			var state = data.State;

			if( process == null || state == null )
				return false;

			var branches = ( (StateObject)state ).GetAvailableBranches( this );

			// A filter keeps only the available branches whose GUID it lists. Listed GUIDs that
			// are not available are ignored.
			if( !transitions.IsNullOrEmpty() )
				branches = branches.Where( b => transitions.Any( t => t == b.Guid ) ).ToArray();

			if( branches.Length == 0 )
			{
				// When no branch remains, the exception goes to the exceptions event first. It is
				// thrown only if that call returns false, and otherwise the method returns false.
				var ex = new NoSolutionException( process, state );
				if( !EventsManager.Exceptions.Throw( data, ex ) )
					throw ex;

				return false;
			}

			// Action i pairs with branch i, and the original action goes to branches[0]. For three
			// branches this gives the original plus two copies and three tasks.
			var actions = Branch( branches.Length );

			var tasks = new ProcessesTaskAction[actions.Count];
			for( int i = 0; i < actions.Count; i++ )
				tasks[i] = branches[i].CreateTaskAction( actions[i] );

			// The copies are already created and committed before registration, and a registration
			// failure is reported with the state and branches.
			if( !WorkflowDispatcher.RegisterSequence( Reference.Connection, tasks ) )
				throw new InvalidOperationException( string.Format( "State: {0} Branches: {1}", data.State, string.Join( "; ", branches.OfType<BranchObject>() ) ) );

			return true;
		}

		/// <summary>
		/// Marked obsolete with error set, so calls to it do not compile, and reaching it by other
		/// means throws NotSupportedException.
		/// </summary>
		[Obsolete( "Use GoTransitions(ExitStateContextData data, Guid transition)", true )]
		public void GoTransitions( ProcessReferenceObject process, StateObject state, IEnumerable<Guid> transitions )
		{
			throw new NotSupportedException();
		}

		#endregion

		#endregion
	}

	public static class Converter
	{
		/// <summary>
		/// Matches exact values only, so combinations other than Errored (6), such as Run | Paused
		/// (3), map to an empty string.
		/// </summary>
		public static string GetString( this ActiveActionReferenceObject.StatusTypes status )
		{
			switch( status )
			{
				case ActiveActionReferenceObject.StatusTypes.Run: return Texts.ProcessReferenceObject_StatusTypes_Run;
				case ActiveActionReferenceObject.StatusTypes.Paused: return Texts.ProcessReferenceObject_StatusTypes_Paused;
				case ActiveActionReferenceObject.StatusTypes.Errored: return Texts.ProcessReferenceObject_StatusTypes_Errored;
				case ActiveActionReferenceObject.StatusTypes.Completed: return Texts.ProcessReferenceObject_StatusTypes_Completed;
			}

			return string.Empty;
		}
	}
}
