/*
 * Models one state node of a procedure chart. It exposes the node's layout parameters, its
 * outgoing branches through the Branches one-to-many group, and an optional style link. Incoming
 * branches are found in one of two ways: by scanning the owner procedure's in-memory states while
 * the procedure is being changed or its states are fully loaded, or otherwise by a filtered query
 * on the state reference. Every Enter and Exit overload ends in DoEventAction, which builds a
 * RaiseEventTaskAction and either attaches it to the current macro exit or registers it with the
 * workflow dispatcher. Event handlers, dialogs and variable parameters live in the owner
 * procedure's ExtendedDataAdapter and follow the object's edit cycle: they are saved on apply,
 * dropped on cancel and removed on delete.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Assignments;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.ReceiveTimers;
using SelroLia.DOCs.Model.References.Styles;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Processes.Dialogs;
using SelroLia.DOCs.Model.Processes.Dispatching;
using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Events.Handlers;
using SelroLia.DOCs.Model.Processes.Notification;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Objects.Exceptions;
using SelroLia.DOCs.Model.Processes.Objects.Rules;
using SelroLia.DOCs.Model.Processes.Parameters;
using SelroLia.DOCs.Model.Processes.Resources;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Procedures
{
	/// <summary>
	/// Базовый класс для объектов-состояний.
	/// </summary>
	public class StateObject : SpecialReferenceObject<StateReference>, IDefaultProcedureChartElement, IDefaultProcedureChartReferenceObject, ISupportVariableParameters
	{
		/// <summary>
		/// Construction is internal, so instances are made for a StateReference, which is handed to
		/// the base special reference object.
		/// </summary>
		internal StateObject( StateReference reference ) :
			base( reference )
		{
		}

		/// <summary>
		/// These names are passed to DoEventAction by Enter and Exit, and GetIsCompetitive receives
		/// the same string.
		/// </summary>
		internal const string EnterEventName = "Enter";
		internal const string ExitEventName = "Exit";

		#region Атрибуты
	
		public StateType Class
		{
			get
			{ 
				// The cast throws if the base class object is not a StateType. OnApplyingChanges
				// reads the maximum exits and entries attributes from it.
				return (StateType) base.Class;
			}
		}

		#endregion

		#region Поля

		/// <summary>
		/// Each guid keys a value in ParameterValues. Every property below casts the value stored
		/// under its guid to a fixed parameter type, so a value of another type makes the getter
		/// throw.
		/// </summary>
		public static class Fields
		{
			public readonly static Guid X = new Guid( "3ddc2e83-1f95-49f3-9990-069c6d204d6d" );
			public readonly static Guid Y = new Guid( "799bc40c-1cfa-4fad-bdfc-6ffe0aef6fd9" );
			public readonly static Guid Width = new Guid( "297099c1-eb41-4353-852d-1b49a2a1e3c5" );
			public readonly static Guid Height = new Guid( "006b26c1-b1ab-4228-a76f-99a8158b9152" );
			public readonly static Guid Name = new Guid( "8c2e2c13-9a94-4d2f-a084-17791a312aeb" );
			public readonly static Guid LayerNumber = new Guid( "e3229f43-c057-4ee7-9085-d67986f62ee9" );
			public readonly static Guid EventHandlersData = new Guid( "b660e767-c63c-4199-977e-1b2b61a98009" );
		}

		public DoubleParameter X
		{
			get
			{
				// X, Y, Width and Height are the node's chart geometry, stored as double
				// parameters. LayerNumber is stored as an integer parameter.
				return (DoubleParameter) ParameterValues[Fields.X];
			}
		}

		public DoubleParameter Y
		{
			get
			{
				return (DoubleParameter) ParameterValues[Fields.Y];
			}
		}

		public Int32Parameter LayerNumber
		{
			get
			{
				return (Int32Parameter) ParameterValues[Fields.LayerNumber];
			}
		}

		public DoubleParameter Width
		{
			get
			{
				return (DoubleParameter) ParameterValues[Fields.Width];
			}
		}

		public DoubleParameter Height
		{
			get
			{
				return (DoubleParameter) ParameterValues[Fields.Height];
			}
		}

		public StringParameter Name
		{
			get
			{
				return (StringParameter) ParameterValues[Fields.Name];
			}
		}

		/// <summary>
		/// Only internal code can reach the raw event handler data string. Public callers use
		/// ProcessEventHandlers instead.
		/// </summary>
		internal StringParameter EventHandlersData => (StringParameter) ParameterValues[Fields.EventHandlersData];

		#endregion

		#region Связи

		public static class Relations
		{
			/// <summary>
			/// Style is a to-one link read with GetObject. Groups.Branches is the one-to-many group
			/// that holds this state's outgoing branches, and the same guid names the relation used
			/// in every query filter below.
			/// </summary>
			public readonly static Guid Style = new Guid( "1026ebdc-4ea9-431d-a980-14a784a90b58" );
		}

		public static class Groups
		{
			public readonly static Guid Branches = new Guid( "4f26d906-cdce-4cdd-aa1d-e621cfa8b6f5" );
		}
		
		public OneToManyRelation BranchesLink
		{
			get
			{
				return Links.ToMany[ Groups.Branches ];
			}
		}

		public BranchReference BranchesReference
		{
			get
			{
				// This is null when the link reference is not a BranchReference. AddBranch and
				// GetInOutBranch dereference it without a check.
				return BranchesLink.LinkReference as BranchReference;
			}
		}

		public BranchObject[] StateBranches
		{
			get
			{
				// Builds a new array of the linked BranchObject rows on every call, so callers may
				// hold it without tracking later link changes.
				return BranchesLink.GetLinkedObjects<BranchObject>().TakeArray();
			}
		}

		public SchemeElementStyleObject Style
		{
			get
			{
				var styleReference = GetObject ( Relations.Style );

				// Returns null both when nothing is linked and when the linked object is not a
				// SchemeElementStyleObject.
				return styleReference as SchemeElementStyleObject;
			}

			set
			{
				this.Modify (
				s =>
				{	
					s.SetLinkedObject ( Relations.Style, value );
				} );
			}
		}
		#endregion

		public override Boolean IsModified
		{
			get
			{
				// Also reports a change when the adapter holds unsaved extended data for this
				// object or for any loaded row of its table links, as found by CheckIsModified.
				return base.IsModified || CheckIsModified( this );
			}
		}

		#region Обработчики событий
		/// <summary>
		/// Changed is raised only by OnChanged, which runs after a successful EndChanges through
		/// the chart interface. EndChangesEvent is raised from OnApplyingChanges once the exit and
		/// entry limits pass.
		/// </summary>
		public event EventHandler Changed;

		public event Action< StateObject > EndChangesEvent;

		public IEnumerable< ProcessEventHandlerCollection > ProcessEventHandlers
		{
			get
			{
				// Handlers are not stored on the state. They are read from the owner procedure's
				// adapter on each access, and Dialogs works the same way.
				return OwnerProcedure.ExtendedDataAdapter.GetHandlers( this );
			}
		}
		#endregion

		#region Диалоги
		public DialogUsingCollection Dialogs
		{
			get
			{	
				return OwnerProcedure.ExtendedDataAdapter.GetDialogs( this );
			}
		}

        #endregion

        #region Основной жизненный цикл состояния
		/// <summary>
		/// Владелец
		/// </summary>
		public ProcedureReferenceObject OwnerProcedure
		{
			get
			{
				// The master object must be a ProcedureReferenceObject, otherwise the cast throws.
				// Almost every navigation and extended-data member depends on this.
				return (ProcedureReferenceObject) MasterObject;
			}
		}

		/// <summary>
		/// These capability flags default to false here, and derived state types override them.
		/// </summary>
		protected virtual Boolean IsAlwaysCreateTask
		{
			get
			{
				return false;
			}
		}

		public virtual Boolean IsUserDecides
		{
			get
			{
				return false;
			}
		}

		public virtual Boolean SupportDuration
		{
			get
			{
				return false;
			}
		}

		public virtual Boolean SupportSolutions
		{
			get
			{
				return false;
			}
		}
		#endregion

		#region Навигация
		/// <summary>
		/// Установить переход из одного состояния в другое.
		/// </summary>
		/// <param name="targetState">Целевое состояние.</param>
		/// <returns>Объект перехода между состояниями.</returns>
		public BranchObject AddBranch (
			StateObject targetState )
		{
			// The branch is created inside this state's BranchesReference, which makes it an
			// outgoing branch, and its target is set afterwards. No edit session is opened here.
			if ( targetState == null )
				throw new ArgumentNullException ( "targetState" );

			var branch = BranchesReference.CreateReferenceObject ( BranchesReference.Classes.Branch );

			branch.SetTargetState ( targetState );

			return branch;
		}

		[ObsoleteAttribute( "Use StateBranches" )]
		public ReferenceObjectCollection< BranchObject > Branches
		{
			get
			{
				return BranchesReference.Objects;
			}
		}

		public BranchObject[] GetInBranches()
		{
			// When the procedure is being edited or all its states are loaded, the in-memory graph
			// is current, so the scan avoids a query.
			if ( MasterObject.Changing || OwnerProcedure.ProcedureStatesReference.Objects.State == LoadState.Loaded )
			{
				return GetInBranchesOnChanging();
			}

			var guid = Guid;

			var reference = Reference;
			var group = reference.ParameterGroup;
			var relation = group.FindRelation( Groups.Branches );
			var targetState = relation[ BranchObject.Fields.TargetState ];

			StateObject[] states;

			// Finds every state that owns at least one Branches row whose TargetState equals this
			// state's guid.
			using ( var filter = new Filter( group ) )
			{
				filter.Terms.AddTerm( targetState, ComparisonOperator.Equal, guid, relation );

				states = reference.Find( filter ).OfType<StateObject>().ToArray();
			}

			if ( states.Length == 0 )
			{
				return Array.Empty<BranchObject>();
			}

			// States whose branch ids or branch objects are not loaded are gathered so that one
			// RelationTree fill can load all their branches. That fill uses a clone of the first
			// state's load settings with the Branches relation added.
			var notLoadedStates = states.Where( s =>
			{
				var branches = s.BranchesLink;

				return !branches.IsLinkedObjectIdsLoaded || !branches.IsLoaded;
			} ).ToArray();

			if ( notLoadedStates.Length > 0 )
			{
				var relationTree = new RelationTree( notLoadedStates );
				var settings = states[ 0 ].Reference.LoadSettings.Clone();

				settings.AddRelation( Groups.Branches );

				relationTree.Fill( settings );
			}

			// One source state may own several branches into this state, and all of them are
			// returned. Distinct only drops repeats of the same branch object.
			return states.SelectMany( s => s.StateBranches.Where( b => b.TargetState.Value == guid ) ).Distinct().ToArray();
		}

		private BranchObject[] GetInBranchesOnChanging()
		{
			var targetState = Guid;

			// Scans ProcedureStates whatever their load state, which is why OnDeleting uses this
			// form while the procedure is changing.
			return OwnerProcedure.ProcedureStates.SelectMany( state => state.StateBranches.Where( branch => branch.TargetState.Value == targetState ) ).ToArray();
		}

		private StateObject GetInBranchState( Guid objectGuid )
		{
			// An empty guid never names a branch, so the method returns null before any search.
			if ( objectGuid == Guid.Empty )
				return null;

			var targetState = Guid;

			if ( MasterObject.Changing )
			{
				// While the procedure is being changed, pending in-memory branches must be
				// searched, because a query would only see stored data.
				foreach ( var state in OwnerProcedure.ProcedureStates )
				{
					if ( !state.BranchesLink.IsEmptyLinkedObjects )
					{
						var branch = state.StateBranches.FirstOrDefault( b => b.Guid == objectGuid && b.TargetState.Value == targetState );

						if ( branch != null )
						{
							return branch.OwnerState;
						}
					}
				}
			}

			else if ( OwnerProcedure.ProcedureStatesReference.Objects.State == LoadState.Loaded )
			{
				foreach ( var state in OwnerProcedure.ProcedureStates )
				{
					if ( !state.BranchesLink.IsEmptyLinkedObjects )
					{
						// When all states are loaded, the scan stops at the first state whose
						// branches are not loaded and falls through to the query below.
						if ( state.BranchesReference.Objects.State != LoadState.Loaded )
							break;

						var branch = state.StateBranches.FirstOrDefault( b => b.Guid == objectGuid && b.TargetState.Value == targetState );

						if ( branch != null )
						{
							return branch.OwnerState;
						}
					}
				}
			}
			else
			{
				// This path searches only states and branches that are already loaded and never
				// triggers loading.
				foreach ( var state in OwnerProcedure.ProcedureStatesReference.GetLoadedStates() )
				{
					if ( !state.BranchesLink.IsEmptyLinkedObjects )
					{
						var branch = state.BranchesReference.GetLoadedBranches().FirstOrDefault( b => b.Guid == objectGuid && b.TargetState.Value == targetState );

						if ( branch != null )
						{
							return branch.OwnerState;
						}
					}
				}
			}

			// This fallback runs whenever the in-memory search finds nothing. Its two terms match
			// the branch row's own guid and its target, and the search is capped at one result.
			var reference = Reference;
			var group = reference.ParameterGroup;
			var relation = group.FindRelation( Groups.Branches );
			var targetStateParameter = relation[ BranchObject.Fields.TargetState ];

			using ( var filter = new Filter( group ) )
			{
				filter.Terms.AddTerm( relation[ SystemParameterType.Guid ], ComparisonOperator.Equal, objectGuid, relation );
				filter.Terms.AddTerm( targetStateParameter, ComparisonOperator.Equal, targetState, relation );

				return reference.Find( filter, 1 ).FirstOrDefault() as StateObject;
			}
		}

		public BranchObject GetInBranch( Guid objectGuid )
		{
			// Finds the owning state first, then looks the branch up by guid inside that state.
			// The result is null when no state owns such a branch.
			return GetInBranchState( objectGuid )?.BranchesReference.Find( objectGuid );
		}

		public Boolean IsInBranch( Guid objectGuid )
		{
			return GetInBranchState( objectGuid ) != null;
		}

		public StateObject[] GetInStates()
		{
			var targetState = Guid;

			if ( MasterObject.Changing || OwnerProcedure.ProcedureStatesReference.Objects.State == LoadState.Loaded )
			{
				// Distinct collapses a source state with several branches here into one entry. For
				// example, if A has two branches into this state and B has one, the result is A
				// and B.
				return OwnerProcedure.ProcedureStates
					.SelectMany( state => state.BranchesLink.GetLinkedObjects< BranchObject >().Where( branch => branch.TargetState.Value == targetState ) )
					.Select( b => b.OwnerState ).Distinct().ToArray();
			}

			var reference = Reference;
			var group = reference.ParameterGroup;
			var relation = group.FindRelation( Groups.Branches );
			var targetStateParameter = relation[ BranchObject.Fields.TargetState ];

			using ( var filter = new Filter( group ) )
			{
				filter.Terms.AddTerm( targetStateParameter, ComparisonOperator.Equal, targetState, relation );

				return reference.Find( filter ).OfType<StateObject>().ToArray();
			}
		}

		internal IReadOnlyCollection< int > GetInStateIds()
		{
			var targetState = Guid;

			if ( MasterObject.Changing || OwnerProcedure.ProcedureStatesReference.Objects.State == LoadState.Loaded )
			{
				// The in-memory path returns a HashSet of ids, while the query path fills an array
				// with one entry per found state. Both are exposed as a read-only collection.
				return OwnerProcedure.ProcedureStates
					.SelectMany( state => state.BranchesLink.GetLinkedObjects< BranchObject >().Where( branch => branch.TargetState.Value == targetState ) )
					.Select( b => b.OwnerState.Id ).ToHashSet();
			}

			var reference = Reference;
			var group = reference.ParameterGroup;
			var relation = group.FindRelation( Groups.Branches );
			var targetStateParameter = relation[ BranchObject.Fields.TargetState ];

			using ( var filter = new Filter( group ) )
			{
				filter.Terms.AddTerm( targetStateParameter, ComparisonOperator.Equal, targetState, relation );

				var items = reference.Find( filter );
				var result = new Int32[ items.Count ];

				for ( var i = 0; i < items.Count; ++i )
				{
					result[ i ] = items[ i ].Id;
				}

				return result;
			}
		}

		internal IReadOnlyCollection< Guid > GetInStateGuids()
		{
			var targetState = Guid;

			if ( MasterObject.Changing || OwnerProcedure.ProcedureStatesReference.Objects.State == LoadState.Loaded )
			{
				// Mirrors GetInStateIds, but collects guids instead of ids.
				return OwnerProcedure.ProcedureStates
					.SelectMany( state => state.BranchesLink.GetLinkedObjects< BranchObject >().Where( branch => branch.TargetState.Value == targetState ) )
					.Select( b => b.OwnerState.Guid ).ToHashSet();
			}

			var reference = Reference;
			var group = reference.ParameterGroup;
			var relation = group.FindRelation( Groups.Branches );
			var targetStateParameter = relation[ BranchObject.Fields.TargetState ];

			using ( var filter = new Filter( group ) )
			{
				filter.Terms.AddTerm( targetStateParameter, ComparisonOperator.Equal, targetState, relation );

				var items = reference.Find( filter );
				var result = new Guid[ items.Count ];

				for ( var i = 0; i < items.Count; ++i )
				{
					result[ i ] = items[ i ].Guid;
				}

				return result;
			}
		}

		public BranchObject GetInOutBranch( Guid objectGuid )
		{
			if ( objectGuid == Guid.Empty )
				return null;

			// This state's own outgoing branches are searched first, and incoming ones only when
			// none matches.
			var outBranch = BranchesReference.Find( objectGuid );

			if ( outBranch == null )
			{
				return GetInBranch( objectGuid );
			}

			return outBranch;
		}

		/// <summary>
		/// Получить список исходящих переходов, которые могут быть возможно осуществить для действия.
		/// </summary>
		/// <param name="activeAction">Действие.</param>
		public BranchObject[] GetAvailableBranches( ActiveActionReferenceObject activeAction )
		{
			// A null action yields an empty array instead of an exception.
			if ( activeAction == null )
			{
				return Array.Empty<BranchObject>();
			}

			// The result is ordered by the system Order field, so a branch group without ordering
			// is rejected.
			if ( !BranchesLink.LinkGroup.SupportsOrder )
				throw new InvalidOperationException( SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.TransitionReferenceOrderError );

			// For example, branches with Order 2, 1 and 3, where branch 2 fails CanDoTransition,
			// give the branches ordered 1 then 3.
			return StateBranches.OrderBy( b => b.SystemFields.Order.Value ).Where( b => b.CanDoTransition( activeAction ) ).ToArray();
		}

		public virtual BranchObject[] GetAvailableSolutions( ActiveActionReferenceObject activeAction)
		{
			// By default solutions are the same as the available branches. Derived states can
			// override this.
			return GetAvailableBranches( activeAction );
		}
		#endregion

		#region Управление жизненным циклом
		
		internal Boolean Enter ( ProcessActionContextData data )
		{
			// Every Enter overload ends here. Null data returns false and raises nothing.
			if ( data == null )
				return false;

			return DoEventAction ( data, EnterEventName );
		}

		public Boolean Enter ( EventContext context )
		{
			// Context data that is missing or is not ProcessActionContextData makes Enter return
			// false.
			if ( !( context?.Data is ProcessActionContextData actionContextData ) )
				return false;

			return Enter ( actionContextData.ActiveAction );
		}

		public Boolean Enter (
			ActiveActionReferenceObject activeAction )
		{
			if ( activeAction == null )
				return false;

			// The public overload records Guid.Empty as the transition, meaning no particular
			// branch led into the state.
			return Enter( CreateEnterStateContextData( this, activeAction, Guid.Empty ) );
		}

		internal Boolean Enter ( ActiveActionReferenceObject activeAction, Guid transitionGuid )
		{
			if ( activeAction == null )
				return false;

			return Enter( CreateEnterStateContextData( this, activeAction, transitionGuid ) );
		}

		public Boolean Exit ( EventContext context )
		{
			// The Exit overloads fill in DateTime.Now and nulls for each omitted argument, and all
			// of them reach the nine-argument form.
			return Exit ( context, DateTime.Now );
		}

		public Boolean Exit ( EventContext context, List< Guid > transitions )
		{
			return Exit ( context, DateTime.Now, transitions );
		}

		public Boolean Exit ( EventContext context, DateTime startTime )
		{
			return Exit ( context, startTime, null );
		}

		public Boolean Exit ( EventContext context, DateTime startTime, IReadOnlyCollection< Guid > transitions )
		{
			if ( !( context?.Data is ProcessActionContextData actionContextData ) )
				return false;

			return Exit ( actionContextData.ActiveAction, startTime, transitions );
		}

		public Boolean Exit ( ActiveActionReferenceObject activeAction )
		{
			return Exit ( activeAction, DateTime.Now );
		}

		public Boolean Exit ( ActiveActionReferenceObject activeAction, IReadOnlyCollection< Guid > transitions )
		{
			return Exit ( activeAction, DateTime.Now, transitions );
		}

		public Boolean Exit ( ActiveActionReferenceObject activeAction, IReadOnlyCollection< Guid > transitions, User executor, IReadOnlyCollection< CommentInfo > comments )
		{
			return Exit ( activeAction, DateTime.Now, transitions, executor, comments, null );
		}

		public Boolean Exit ( ActiveActionReferenceObject activeAction, DateTime dateTime )
		{
			return Exit ( activeAction, dateTime, null );
		}

		public Boolean Exit ( ActiveActionReferenceObject activeAction, DateTime startTime, IReadOnlyCollection< Guid > transitions )
		{
			return Exit ( activeAction, startTime, transitions, null, null, null );
		}

		public Boolean Exit (
			ActiveActionReferenceObject activeAction,
			DateTime startTime,
			IReadOnlyCollection< Guid > transitions,
			User executor,
			IReadOnlyCollection< CommentInfo > comments,
			ProcessVariableCollection variableChanges )
		{
			return Exit( activeAction, startTime, transitions, null, null, executor, comments, variableChanges );
		}

		public Boolean Exit (
			ActiveActionReferenceObject activeAction,
			DateTime startTime,
			IReadOnlyCollection< Guid > transitions,
			IReadOnlyCollection< ObjectInfo > nextObjects,
			IReadOnlyCollection< NextUserInfo > nextUsers,
			User executor,
			IReadOnlyCollection< CommentInfo > comments,
			ProcessVariableCollection variableChanges )
		{
			return Exit( activeAction, startTime, transitions, nextObjects, nextUsers, executor, comments, variableChanges, null );
		}

		public Boolean Exit (
			ActiveActionReferenceObject activeAction,
			DateTime startTime,
			IReadOnlyCollection< Guid > transitions,
			IReadOnlyCollection< ObjectInfo > nextObjects,
			IReadOnlyCollection< NextUserInfo > nextUsers,
			User executor,
			IReadOnlyCollection< CommentInfo > comments,
			ProcessVariableCollection variableChanges,
			ProcessVariableCollection localVariableChanges )
		{
			// A null action is logged together with server task info and returns false without
			// raising Exit.
			if ( activeAction == null )
			{
				// ReSharper disable once LocalizableElement
				WorkflowDispatcherLog.Write( $"EXIT STATE '{Name}' [Class: '{Class.Name}' / Guid: '{Guid}']: Empty active action" + 
					Environment.NewLine + NotificationsManager.GetServerTaskInfo(), false, false );

				return false;
			}

			// The action's current step must be this state. Otherwise the log records the state or
			// transition the action is actually on, and no Exit event is raised.
			if ( activeAction.StepGuid != Guid )
			{
				var step = activeAction.TryGetState() ?? (ReferenceObject)activeAction.TryGetTransition();

				WorkflowDispatcherLog.Write( $"EXIT STATE '{ToString()}' [Class: '{Class.Name}' / Guid: '{Guid}']: " +
					$"Step mismatch ['{step}' / Class: '{step?.Class.Name}' Guid: '{activeAction.StepGuid}']" + 
					Environment.NewLine + NotificationsManager.GetServerTaskInfo(), false, false );

				return false;
			}

			// The exit data is built by a virtual factory, so derived states can add their own
			// fields before the event is raised.
			var data = CreateExitStateContextData( this, activeAction, transitions, nextObjects, nextUsers, variableChanges, localVariableChanges, executor, comments );

			return DoEventAction( data, ExitEventName, startTime );
		}

		protected virtual StateContextData CreateEnterStateContextData( StateObject state, ActiveActionReferenceObject activeAction, Guid transitionGuid )
		{
			// Derived states override this factory to return richer data. The transition guid
			// records the branch used to enter.
			return new StateContextData( state, activeAction ) { TransitionGuid = transitionGuid };
		}

		protected virtual StateContextData CreateExitStateContextData(
			StateObject state, 
			ActiveActionReferenceObject activeAction, 
			IReadOnlyCollection< Guid > transitions,
			IReadOnlyCollection< ObjectInfo > nextObjects,
			IReadOnlyCollection< NextUserInfo > nextUsers,
			ProcessVariableCollection variableChanges,
			ProcessVariableCollection localVariableChanges,
			User executor,
			IReadOnlyCollection< CommentInfo > comments)
		{
			// The null-conditional calls keep null collections null on the exit data.
			return new ExitStateContextData( state, activeAction )
			{
				TransitionGuids = transitions?.TakeList(),
				NextObjects = nextObjects?.TakeList(),
				NextUsers = nextUsers?.TakeList(),
				VariableChanges = variableChanges,
				LocalVariableChanges = localVariableChanges
			};
		}

		/// <summary>
		/// These are empty hooks. Derived states react to exceptions and warnings raised for a
		/// context.
		/// </summary>
		internal virtual void OnException ( ProcessActionContextData data )
		{
		}

		internal virtual void OnWarning ( ProcessActionContextData data )
		{
		}

		internal void ResolveExceptions(ActiveActionReferenceObject activeAction, Guid executorGuid = default, DescriptionFormatType detailedFormat = default, String detailedDescription = null)
		{
			// Resolves step exceptions without a type filter. The overload below limits resolution
			// to the given types, and ResolveOtherExceptions resolves every type except the given
			// ones.
			StepExceptionsManager.Resolve(this, activeAction, executorGuid, null, detailedFormat, detailedDescription);
		}

		internal void ResolveExceptions(ActiveActionReferenceObject activeAction, Guid executorGuid, params Type[] exceptionTypes)
		{
			var context = new ResolveExceptionContext(ResolveExceptionContextMode.Include, exceptionTypes);

			StepExceptionsManager.Resolve(this, activeAction, executorGuid, context);
		}

		internal void ResolveOtherExceptions(ActiveActionReferenceObject activeAction, Guid executorGuid, params Type[] ignoreExceptionTypes)
		{
			var context = new ResolveExceptionContext(ResolveExceptionContextMode.Ignore, ignoreExceptionTypes);

			StepExceptionsManager.Resolve(this, activeAction, executorGuid, context);
		}

		#endregion

		#region Управление объектом действия
		internal ActiveActionData GetStateData( ActiveActionData data )
		{
			// The runtime type is compared exactly, so data of a derived type is still converted.
			// CopyStateFrom then carries the state portion over onto the converted copy.
			if ( data.GetType() == GetActiveActionDataType() )
				return data;

			var copy = CopyStateData( data );

			copy.CopyStateFrom( data );

			return copy;
		}

		protected virtual Type GetActiveActionDataType()
		{
			return typeof( ActiveActionData );
		}

		protected virtual ActiveActionData CopyStateData( ActiveActionData data )
		{
			return ActiveActionData.CreateFrom( data );
		}
		#endregion

		#region Проверка основный параметров
		internal virtual CheckRuleResult IsMainParametersSet( HashSet<Guid> checkedItems, Dictionary<Guid, bool> checkedData )
		{
			// The base state has no required parameters, so the check always succeeds unless a
			// derived state overrides it.
			return CheckRuleResult.Success;
		}
		#endregion

		#region Переопределяемые методы работы с переменными
		/// <summary>
		/// ResetEntries and SetDefaults do nothing here. Derived states override them.
		/// </summary>
		public virtual void ResetEntries( IEnumerable< Guid > set )
		{
		}

		public virtual void SetDefaults( IEnumerable< Guid > set )
		{
		}

		public void ChangeEntries( Dictionary< Guid, Guid > map )
		{
			// Pairs are applied one at a time. With both A→B and B→C, a branch that pointed at A
			// ends at C if the B→C pair is applied later.
			foreach ( var kv in map )
			{
				ChangeEntry( kv.Key, kv.Value );
			}
		}

		public virtual void ChangeEntry( Guid oldGuid, Guid newGuid )
		{
			// This records whether the caller already holds an edit session, so only a session
			// opened here is ended or cancelled here.
			var needEndChanges = !Changing;

			try
			{
				var collection = StateBranches.Where( o => o.TargetState.Value == oldGuid ).ToArray();

				// An edit session is opened only when some branch actually targets the old guid.
				if ( collection.Length > 0 )
				{
					if ( !Changing )
					{
						BeginChanges();
					}

					foreach ( var o in collection )
					{
						// Each branch is edited in its own session. If it fails, that session is
						// cancelled and the error is rethrown, which also cancels the outer
						// session.
						o.BeginChanges();

						try
						{
							o.TargetState.Value = newGuid;

							o.EndChanges();
						}
						catch
						{
							if ( o.Changing )
							{
								o.CancelChanges();
							}

							throw;
						}
					}
				}

				// If no branch matched and the state was not already changing, Changing is false
				// and nothing needs ending.
				if ( needEndChanges && Changing )
				{
					EndChanges();
				}
			}
			catch
			{
				if ( needEndChanges && Changing )
				{
					CancelChanges();
				}

				throw;
			}
		}
		#endregion

		#region Переменные параметров событий

		public ParameterValueCollection SetParameterValue( ReferenceObject ro, ProcessParameterInfo parameter, ParameterValue value )
		{
			// SetParameterValue and GetParameterValue reject a null object. RemoveParameterValue
			// and GetParameterValues pass it on to the adapter unchecked.
			if ( ro == null )
				throw new ArgumentNullException( "ro" );

			return OwnerProcedure.ExtendedDataAdapter.SetParameterValue( ro, parameter, value );
		}

		public void RemoveParameterValue( ReferenceObject ro, ProcessParameterInfo parameter )
		{
			OwnerProcedure.ExtendedDataAdapter.RemoveParameterValue( ro, parameter );
		}

		public ICollection< ParameterValueCollection > GetParameterValues( ReferenceObject ro )
		{
			return OwnerProcedure.ExtendedDataAdapter.GetParameterValues( ro );
		}

		public ParameterValue[] GetParameterValue( ReferenceObject ro, Guid parameterGuid )
		{
			if ( ro == null )
				throw new ArgumentNullException( "ro" );

			return OwnerProcedure.ExtendedDataAdapter.GetParameterValue( ro, parameterGuid );
		}

		public String GetVariableData()
		{
			// Returns null when the adapter is not a ProcedureExtendedDataAdapter.
			return ( OwnerProcedure.ExtendedDataAdapter as ProcedureExtendedDataAdapter )?.GetExtendedData( this );
		}

		public void SetVariableData( String data, Dictionary< Guid, Guid > map )
		{
			var objects = new List< ReferenceObject >();

			// Collects this object together with all of its list objects, so that new guids can be
			// matched against them.
			ProcedureExtendedDataAdapter.GetObjectWithAllListObjects( this, objects );

			// The map goes from old guid to new guid. It is turned into a map from old guid to the
			// object that now carries the new guid, and pairs whose new guid matches no object are
			// dropped. For example, {G1→G2} with a branch whose guid is G2 gives {G1: branch}.
			var result = map.Select( o => new { OldGuid = o.Key, ReferenceObject = objects.FirstOrDefault( obj => obj.Guid == o.Value ) } ).
				Where( o => o.ReferenceObject != null ).ToDictionary( o => o.OldGuid, o => o.ReferenceObject );

			( OwnerProcedure.ExtendedDataAdapter as ProcedureExtendedDataAdapter )?.SetExtendedData( data, result );
		}
		#endregion

		public Dictionary< Guid, Guid > GetPrototypeMap( Boolean deletePrototypeData = true )
		{
			// Maps the prototype guid to this object's guid. By default the stored prototype is
			// cleared, so a second call returns an empty map.
			var map = new Dictionary< Guid, Guid >();

			GetPrototypeData( map, deletePrototypeData );

			return map;
		}

		/// <summary>
		/// RegisterPrototype fills this through a ref argument when an edit begins. Guid.Empty
		/// means no prototype has been recorded.
		/// </summary>
		private Guid _prototypeData;

		private void SaveExtendedData( ReferenceObject ro )
		{
			if ( ro == null )
				return;

			// Applying is skipped while the adapter is uninitialized, but the recursion into table
			// rows still runs.
			if ( OwnerProcedure.IsExtendedDataAdapterInitialized )
				OwnerProcedure.ExtendedDataAdapter.ApplyChanges( ro );

			// Recurses into rows of the table-style one-to-many links that CanSaveExternalData
			// allows, so nested rows have their extended data applied too.
			foreach ( ReferenceObject obj in ro.Links.ToMany.OfType< OneToManyTable >().Where( CanSaveExternalData ).SelectMany( t => t.Objects ) )
			{
				SaveExtendedData( obj );
			}
		}

		protected virtual Boolean CanSaveExternalData( OneToManyTable table )
		{
			return true;
		}

		protected override void OnBeginChanges ( Boolean isAdded )
		{
			base.OnBeginChanges ( isAdded );

			// Registration happens after the base begin, on every edit session, including the one
			// for a newly added object.
			ProcedureReferenceObject.CreateCopyManager.RegisterPrototype( this, ref _prototypeData );
		}

		protected override Boolean OnApplyingChanges ( Boolean endChanges )
		{
			// Extended data is applied before the limits are checked.
			SaveExtendedData ( this );

			// For example, with MaxExits set to 2 and three outgoing branches, the changes are
			// cancelled and an InvalidOperationException is thrown. A missing attribute leaves
			// that limit unchecked.
			if (
				( !Class.ExistMaxExitsAttribute || Class.MaxExitsAttribute >= StateBranches.Length ) &&
				( !Class.ExistMaxEntriesAttribute || Class.MaxEntriesAttribute >= GetInBranches().Length ) )
			{
				EndChangesEvent?.Invoke ( this );
			}
			else
			{
				CancelChanges ();

				throw new InvalidOperationException ( SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.MaxExitsOrEntriesValidationException );
			}

			return base.OnApplyingChanges( endChanges );
		}

		protected Boolean DoEventAction( ProcessActionContextData data, String eventName )
		{
			// Uses the current time as the event start time.
			return DoEventAction( data, eventName, DateTime.Now );
		}

		protected Boolean DoEventAction( ProcessActionContextData data, String eventName, DateTime startTime )
		{
			// Without a process there is nowhere to raise the event, so the call is logged and
			// returns false.
			if ( data?.Process == null )
			{
				// ReSharper disable once LocalizableElement
				WorkflowDispatcherLog.Write( $"EXIT STATE '{Name}' [Class: '{Class.Name}' / Guid: '{Guid}']: Empty process '{data?.ProcessGuid}'" + 
					Environment.NewLine + NotificationsManager.GetServerTaskInfo(), false, false );

				return false;
			}

			if ( data is ExitStateContextData exitData )
			{
				// Comments pending in EventsManager are merged into the exit data, with Union
				// dropping duplicates.
				var comments = EventsManager.Comments.CurrentComments;

				if ( comments.Length > 0 )
				{
					exitData.Comments = exitData.Comments.Union( comments ).ToArray();
				}
			}

			// Pending comments are removed for every event, Enter included, so they are not
			// attached to a later Exit.
			EventsManager.Comments.Remove();

			var task = new RaiseEventTaskAction( eventName, data ){ IsCompetitive = GetIsCompetitive( eventName ) };
			var context = EventsManager.EventContext;

			// When the current context allows macro exits and belongs to this same state, the task
			// is added to that macro exit instead of being dispatched.
			if ( context != null && context.CanMacroExit )
			{
				if ( context.Data is StateContextData currentStateContextData )
				{
					if ( data is StateContextData contextData && currentStateContextData.StateGuid == contextData.StateGuid )
					{
						return context.AddMacroExit( task, startTime );
					}
				}
			}

			// The task is registered directly only when a context exists and needs no sequence.
			// With no context it is always registered as a sequence.
			if ( context != null && !context.NeedSequence )
			{
				return WorkflowDispatcher.Register( Reference.Connection, task, startTime );
			}

			return WorkflowDispatcher.RegisterSequence( Reference.Connection, task, startTime );
		}

		internal virtual Boolean GetIsCompetitive( String eventName )
		{
			// Every event is competitive by default. Derived states can override this per event
			// name.
			return true;
		}

		protected void OnChanged()
		{
			Changed?.Invoke( this, new EventArgs() );
		}

		#region IProcedureChartReferenceObject

		void IDefaultProcedureChartReferenceObject.BeginChanges( Boolean reload )
		{
			// Forwards to the base edit begin. The explicit interface keeps this reload overload
			// off the public surface of StateObject.
			base.BeginChanges( reload );
		}

		ClassObject IDefaultProcedureChartReferenceObject.Class => Class;

		bool IDefaultProcedureChartReferenceObject.EndChanges()
		{
			// Changed fires only when EndChanges succeeds through this interface path.
			var result = EndChanges();

			if ( result )
			{
				OnChanged();
			}

			return result;
		}

		#endregion

		protected override Boolean OnDeleting ()
		{
			var changedBranchOwners = new HashSet< StateObject >();

			try
			{
				// Incoming branches belong to other states and are deleted before this state goes.
				// The in-memory scan is used because deletion happens during an edit.
				var ownerBranches = GetInBranchesOnChanging();

				foreach ( var ownerBranch in ownerBranches )
				{
					var ownerState = ownerBranch.OwnerState;

					if ( !ownerState.IsDeleted )
					{
						// Owners opened here are tracked so they can be ended or cancelled
						// together. Owners already changing are left to their caller.
						if ( !ownerState.Changing )
						{
							changedBranchOwners.Add( ownerState );

							ownerState.BeginChanges( true );
						}

						ownerBranch.Delete();
					}
				}

				foreach ( var branchOwner in changedBranchOwners.Where( s => s.Changing ) )
				{
					branchOwner.EndChanges();
				}
			}
			catch
			{
				// On failure only the sessions opened here are cancelled, and then the exception
				// is rethrown.
				foreach ( var branchOwner in changedBranchOwners.Where( s => s.Changing ) )
				{
					branchOwner.CancelChanges();
				}

				throw;
			}

			// Extended data is removed only after every incoming branch was deleted without error.
			OwnerProcedure.ExtendedDataAdapter.RemoveExtendedData( this );

			return base.OnDeleting ();
		}

		#region Стало массой параметров состояния
		/// <summary>
		/// Parameters with these guids are created as DurationParameter. The list covers several
		/// derived state kinds because this one Parameters class serves all of them.
		/// </summary>
		private static readonly Guid[] _durationParameters =
		{
			WorkObject.Fields.Duration,
			WorkObject.Fields.GlobalDuration,
			AgreementObject.Fields.Duration,
			AgreementObject.Fields.GlobalDuration,
			StandbyObject.Fields.MaxStandbyTime,
			DelayOfObject.Fields.Duration,
			SummatorObject.Fields.Duration,
			WaitActionObject.Fields.Duration,
			WaitNotificationObject.Fields.Duration
		};

		private sealed class Parameters : ReferenceObjectParameters
		{
			public Parameters( StateObject owner ) :
				base( owner )
			{
			}

			protected override Parameter CreateParameter( ParameterInfo info )
			{
				// Any guid not in the list gets the default parameter type from the base class.
				if ( _durationParameters.Contains( info.Guid ) )
				{
					return new DurationParameter( this, info );
				}
				else
				{
					return base.CreateParameter( info );
				}
			}
		}

		protected override ReferenceObjectParameters CreateParameters()
		{
			return new Parameters( this );
		}
		#endregion

		#region Наследование списков
		/// <summary>
		/// Turns a white list into a black list by taking every non-table to-many link group,
		/// to-one link group and parameter guid of the object, minus the parent list. For example,
		/// parameters P1 and P2, link L and parent [P1] give [P2, L].
		/// </summary>
		internal static Guid[] ConvertToBlack( ReferenceObject ro, Guid[] parentCollection )
		{
			return
				(
					from link in ro.Links.ToMany where !link.IsTableOneToMany select link.LinkGroup.Guid
				).Union
				(
					from link in ro.Links.ToOne select link.LinkGroup.Guid
				).Union
				(
					from p in ro.ParameterValues select p.ParameterInfo.Guid
				).Except
				(
					parentCollection
				).ToArray();
		}

		internal static Guid[] UnionLists
		(
			ReferenceObject ro,
			Guid[] parentCollection,
			Boolean parentAsWhiteList,
			Guid[] childCollection,
			Boolean childAsWhiteList
		)
		{
			// Two lists of the same kind are simply united. A child white list replaces the parent
			// list. A parent white list with a child black list is first converted to black and
			// then united with the child.
			if ( parentAsWhiteList == childAsWhiteList )
				return parentCollection.Union( childCollection ).Distinct().ToArray();

			if ( childAsWhiteList )
				return childCollection;

			return ConvertToBlack( ro, parentCollection ).Union( childCollection ).Distinct().ToArray();
		}
		#endregion

		internal Boolean CheckIsModified(ReferenceObject ro)
		{
			if (ro == null)
				return false;

			var procedure = OwnerProcedure;

			// Nothing counts as modified while table reloads are locked or the adapter is
			// uninitialized.
			if (procedure.LockTablesReload || !procedure.IsExtendedDataAdapterInitialized)
				return false;

			var adapter = procedure.ExtendedDataAdapter;

			if ( adapter.GetIsModified ( ro ) )
				return true;

			// Recurses only into table links that have loaded rows, so unloaded rows never trigger
			// loading.
			return ro.Links.ToMany.
				Where( obj => obj.IsTableOneToMany && obj.Objects.CountLoaded > 0 ).SelectMany( t => t.Objects ).Any( obj => CheckIsModified( obj ) );
		}

		protected override void OnCancelChanges ( Boolean isAdded, ReferenceObject prototype )
		{
			// Pending adapter changes for this object are dropped before the base cancel restores
			// the object.
			OwnerProcedure.ExtendedDataAdapter.CancelChanges ( this );

			base.OnCancelChanges ( isAdded, prototype );
		}

		internal virtual void GetPrototypeData( Dictionary< Guid, Guid > map, Boolean deletePrototypeData )
		{
			if ( _prototypeData != Guid.Empty )
			{
				// Dictionary.Add throws if the same prototype guid is already in the map.
				map.Add( _prototypeData, Guid );
			}

			if ( deletePrototypeData )
			{
				_prototypeData = Guid.Empty;
			}
		}

        /// <summary>
        /// This hook does nothing here and is overridden by states that react when an active action
        /// changes step.
        /// </summary>
        internal virtual void OnActiveActionStepChange(ActiveActionReferenceObject sender, ActiveActionReferenceObject owner)
        {
        }
    }
}
