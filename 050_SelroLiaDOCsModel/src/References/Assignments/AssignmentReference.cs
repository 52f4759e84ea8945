/*
 * Provides the assignment reference: a special reference whose objects are assignments, memos,
 * group assignments and process assignments. A nested factory builds the reference and its class
 * tree over a master parameter group. Both constructors call Initialize, which tries to load
 * process helpers from the Processes assembly. Whether those helpers exist decides whether
 * process-assignment classes may be created and whether process-specific objects are built. Static
 * methods read a global parameter that decides whether assignments open in mail.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Plugins.Processes;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Model.Plugins;
using SelroLia.DOCs.Common.Plugins;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Credentials;
using System.Threading.Tasks;
using System.Threading;
using SelroLia.DOCs.Model.References.GlobalParameters;
using SelroLia.DOCs.Enums;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Assignments
{
	public class AssignmentReference : SpecialReference<AssignmentReferenceObject>
	{
		/// <summary>
		/// Has an internal constructor, so only code in this assembly creates it; each reference it
		/// makes uses the private master-group constructor.
		/// </summary>
		public class Factory : SpecialReferenceFactory<AssignmentReference, AssignmentTypes>
		{
			internal Factory()
			{
			}

			public override AssignmentReference CreateReference(ParameterGroup masterGroup)
			{
				return new AssignmentReference( masterGroup );
			}

			public override AssignmentTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new AssignmentTypes( masterGroup );
			}

			/// <summary>
			/// Ignores oneToOneLink and only adds the master group parameters to the given
			/// settings.
			/// </summary>
			public override void LoadRequiredParameters(LoadSettings settings, bool oneToOneLink)
			{
				settings.AddMasterGroupParameters();
			}

			/// <summary>
			/// Builds a new set on each call from the AssignmentTypes keys of the class types this
			/// reference handles as special objects.
			/// </summary>
			internal protected override HashSet<Guid> GetReservedTypesOfSpecialReferenceObjects()
			{
				return new HashSet<Guid>()
				{
					AssignmentTypes.Keys.AssignmentReferenceObject,
					AssignmentTypes.Keys.MemoReferenceObject,
					AssignmentTypes.Keys.AssignmentWithExecutorsList,
					AssignmentTypes.Keys.GroupAssignment,
					AssignmentTypes.Keys.ProcessAssignment,
					AssignmentTypes.Keys.AgreementProcessAssignment,
					AssignmentTypes.Keys.WorkProcessAssignment,
					AssignmentTypes.Keys.ExceptionProcessAssignment,
					AssignmentTypes.Keys.DurationExceptionProcessAssignment,
					AssignmentTypes.Keys.NativeExceptionProcessAssignment,
					AssignmentTypes.Keys.NoExecutorExceptionProcessAssignment,
					AssignmentTypes.Keys.NoSolutionExceptionProcessAssignment,
					AssignmentTypes.Keys.ExceptionProcessAssignment,
					AssignmentTypes.Keys.MacroProcessAssignment,
					AssignmentTypes.Keys.RunSubprocessProcessAssignment
				};
			}
		}

		/// <summary>
		/// Fixed identifier that the public constructor passes to the base to select this
		/// reference.
		/// </summary>
		public static readonly Guid ReferenceId = new Guid( "23b96dac-400b-44cd-b7f0-36512062db01" );

		/// <summary>
		/// Set only when ProcessHelper was created, so a null value here means no process support;
		/// CreateReferenceObjectForClass checks it before using it.
		/// </summary>
		private IAssignmentInternalReferenceHelper _processInternalHelper;

		public IAssignmentReferenceHelper ProcessHelper { get; private set; }

		/// <summary>
		/// Stays null until UsersAssistance is first read, then is reused for the life of the
		/// reference.
		/// </summary>
		private AssignmentUsersAssistance _usersAssistance;

		/// <summary>
		/// Класс служит для кэширования запросов ответственных к Структуре организации.
		/// </summary>
		public AssignmentUsersAssistance UsersAssistance => _usersAssistance ?? ( _usersAssistance = new AssignmentUsersAssistance( this ) );

		private void Initialize()
		{
			// A null result is allowed and disables process support, which
			// ValidateNewReferenceObject and CreateReferenceObjectForClass both rely on.
			ProcessHelper = ObjectCreator.CreateObject<IAssignmentReferenceHelper>( AdditionalAssemblies.Processes );

			if( ProcessHelper != null )
			{
				_processInternalHelper = ObjectCreator.CreateObject<IAssignmentInternalReferenceHelper>( AdditionalAssemblies.Processes );
				// Hands the public helper to the internal one so both work with the same helper
				// instance.
				_processInternalHelper.ProcessHelper = ProcessHelper;
			}
		}

		protected override bool ValidateNewReferenceObject(ReferenceObject prototype, ReferenceObject parentObject, ClassObject classObject, bool throwOnError, bool? parentObjectExists = null)
		{
			// Runs the base checks first; the process-assignment rule below only applies when
			// those passed.
			bool validated = base.ValidateNewReferenceObject( prototype, parentObject, classObject, throwOnError, parentObjectExists );

			if( validated )
			{
				if( classObject != null )
				{
					var assignmentProcessAssignmentClass = Classes?.ProcessAssignment;

					if( assignmentProcessAssignmentClass != null )
					{
						// Only classes derived from ProcessAssignment get the extra rule, so memos
						// and plain assignments skip it.
						if( classObject.IsInherit( assignmentProcessAssignmentClass ) )
						{
							// Denied in prototype mode, when no process helper loaded, or when a
							// non-system connection meets a helper with DisableUserCreateObject
							// set. For example, a user connection with that flag true gets false,
							// or an exception if throwOnError is set.
							if( PrototypeMode ||
								ProcessHelper == null ||
								( !Connection.IsSystem && ProcessHelper.DisableUserCreateObject ) )
							{
								// Thrown only when throwOnError is set; otherwise the check
								// returns false.
								if( throwOnError )
									throw new ArgumentException( string.Format( Strings.Messages.CreateObjectsOfTypeDeniedError, classObject.Name ), nameof( classObject ) );

								return false;
							}
						}
					}
				}
			}

			return validated;
		}

		#region Methods

		/// <summary>
		/// Возвращает назначения с привязками к любому справочному объекту (С процессами).
		/// </summary>
		/// <param name="referenceObjectGuid">Системный идентификатор справочного объекта</param>
		/// <returns></returns>
		public List<AssignmentReferenceObject> GetAssociatedAssignments(Guid referenceObjectGuid)
		{
			// Uses the cached objects without reloading them.
			return GetAssociatedAssignments( referenceObjectGuid, false );
		}

		/// <summary>
		/// Возвращает назначения с привязками к любому справочному объекту (С процессами).
		/// </summary>
		/// <param name="referenceObjectGuid">Системный идентификатор справочного объекта</param>
		/// <returns></returns>
		public List<AssignmentReferenceObject> GetAssociatedAssignments(Guid referenceObjectGuid, bool reload)
		{
			// Registers the given guid with the load settings of Objects before the optional
			// reload.
			Objects.LoadSettings.AddParameters( referenceObjectGuid );

			if( reload )
				Objects.Reload();

			var loadSettings = new LoadSettings( ParameterGroup );
			loadSettings.AddRelation( AssignmentReferenceObject.RelationKeys.Files );
			loadSettings.AddRelation( AssignmentReferenceObject.RelationKeys.LinkedMaterials );

			// Loads the Files and LinkedMaterials relations of the loaded objects, so the filter
			// below can read them.
			RelationTree.Fill( Objects, loadSettings, true, !reload );

			// Keeps an assignment when any file or linked material has the given guid; Distinct
			// removes repeated objects before the list is built.
			var resultList = Objects.AsList.Where(
				x => x.Files.AsList.Any( y => y.SystemFields.Guid == referenceObjectGuid ) ||
					x.LinkedMaterials.Any( y => y.SystemFields.Guid == referenceObjectGuid ) ).
				Distinct().
				ToList();

			return resultList;
		}

		private static readonly Guid _globalParameterOpenInMail = new Guid( "fdaf82e5-0ce9-409a-80dc-148de4737ba1" );

		/// <summary>
		/// Открывать ли задачи по умолчанию из почты.
		/// </summary>
		/// <param name="serverConnection">Соединение с сервером.</param>
		/// <returns>true если в почте, иначе false.</returns>
		public static bool OpenAssignmentsInMail(ServerConnection serverConnection)
		{
			if (serverConnection == null)
				throw new ArgumentNullException(nameof(serverConnection));

			// A missing GlobalParameters reference or an unknown parameter leaves global null, so
			// result has no value and the method returns false.
			var global = serverConnection.References.GlobalParameters?.Find(_globalParameterOpenInMail);

			var result = global?.Value.GetBoolean();

			if (result.HasValue)
				return result.Value;

			return false;
		}

		/// <summary>
		/// Открывать ли задачи по умолчанию из почты.
		/// </summary>
		/// <param name="serverConnection">Соединение с сервером.</param>
		/// <returns>true если в почте, иначе false.</returns>
		public static async Task<bool> OpenAssignmentsInMailAsync(ServerConnection serverConnection, CancellationToken token)
		{
			if (serverConnection == null)
				throw new ArgumentNullException(nameof(serverConnection));

			// Returns false early if the global parameters reference or the parameter itself
			// cannot be found, matching the synchronous version.
			var globalRef = await serverConnection.References.GetGlobalParametersAsync(token).ConfigureAwait(false);

			if (globalRef == null)
				return false;

			var global = await globalRef.FindAsync(_globalParameterOpenInMail, token).ConfigureAwait(false);

			if (global == null)
				return false;

			return global.Value.GetBoolean();
		}
		#endregion

		public AssignmentReference(ServerConnection connection)
			: base( connection, ReferenceId )
		{
			Initialize();
		}

		/// <summary>
		/// Used by Factory.CreateReference to build the reference over a master parameter group.
		/// </summary>
		private AssignmentReference(ParameterGroup masterGroup) : base(masterGroup)
		{
			Initialize();
		}

		/// <summary>
		/// Narrows the base class tree to AssignmentTypes so callers can read typed classes such as
		/// ProcessAssignment.
		/// </summary>
		public new AssignmentTypes Classes => (AssignmentTypes)base.Classes;

		protected override AssignmentReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			// Any class that is not an AssignmentType returns null instead of a default object.
			AssignmentType assignmentClassObject = classObject as AssignmentType;

			if (assignmentClassObject == null)
				return null;
			
			// Memo, executors-list and group classes are checked before the process helper, so
			// they never reach it. A process class gets its object from the helper when one is
			// loaded.
			if( assignmentClassObject.IsMemoReferenceObject )
				return new MemoReferenceObject( this );
			else if( assignmentClassObject.IsAssignmentWithExecutorsList )
				return new AssignmentWithExecutorsListObject( this );
			else if( assignmentClassObject.IsGroupAssignment )
				return new GroupAssignmentReferenceObject( this );
			else if( _processInternalHelper != null )
			{
				var processInstance = _processInternalHelper.CreateReferenceObjectForClass( this, assignmentClassObject );

				if( processInstance != null )
					return processInstance;
			}

			// Used when no specific kind matches or when the process helper returns null.
			return new AssignmentReferenceObject( this );
		}
	}
}
