/*
 * Serves the reference of procedure states: finds states by name or GUID, lists them by class,
 * builds the right state subtype for each class, and fills load settings for each kind of state. A
 * name lookup first tries to read the string as a GUID and otherwise filters on the Name field. A
 * class lookup resolves every class GUID through Classes, throwing on an unknown one, and then
 * either filters the list already in memory or runs a server search with an inheritance term. The
 * static load-settings helpers are internal. SetStateLoadSettings rebuilds settings from scratch
 * for one state kind, while SetProcessLoadSettings only adds to process and procedure settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Procedures
{
	public class StateReference : SpecialReference<StateObject>
	{
		#region Классы

		/// <summary>
		/// Builds the reference and its class tree over the same master group.
		/// LoadRequiredParameters always asks for the Name field, which is the field Find(string)
		/// filters on, and ignores oneToOneLink.
		/// </summary>
		internal class Factory : SpecialReferenceFactory<StateReference, StateTypes>
		{
			public override StateReference CreateReference( ParameterGroup masterGroup )
			{
				return new StateReference( masterGroup );
			}


			public override StateTypes CreateClassTree( ParameterGroup masterGroup )
			{
				return new StateTypes( masterGroup );
			}


			public override void LoadRequiredParameters( LoadSettings settings, bool oneToOneLink )
			{
				settings.AddParameters( StateObject.Fields.Name );
			}
		}

		#endregion

		#region Конструкторы

		private StateReference( ParameterGroup group )
			: base( group )
		{
		}

		#endregion

		#region Свойства

		/// <summary>
		/// Hides the base property with a typed view; the as cast yields null if the base class
		/// tree is not a StateTypes.
		/// </summary>
		public new StateTypes Classes => base.Classes as StateTypes;

		#endregion

		#region Методы

		/// <summary>
		/// Null or empty input returns null without any query. Text that parses as a GUID goes to
		/// the GUID overload, so a state whose name is itself GUID text cannot be found by name
		/// here. Otherwise the search is limited to one object, so when several states share a name
		/// only the first one returned is given.
		/// </summary>
		public override StateObject Find( string name )
		{
			if ( String.IsNullOrEmpty( name ) )
				return null;

			Guid guid;

			if ( Guid.TryParse( name, out guid ) )
				return Find( guid );

			StateObject result;

			// The filter is disposed when the block ends, so the result is taken out of the search
			// inside the block.
			using ( var filter = new Filter( ParameterGroup ) )
			{
				filter.Terms.AddTerm(
					ParameterGroup.Parameters.Find( StateObject.Fields.Name ),
					ComparisonOperator.Equal,
					name );

				result = Find( filter, 1, true ).FirstOrDefault()
					as StateObject;
			}

			return result;
		}


		/// <summary>
		/// Mirrors Find step for step. ConfigureAwait(false) lets each continuation run without the
		/// caller's context.
		/// </summary>
		public override async ValueTask<StateObject> FindAsync(
			string name,
			CancellationToken token = default )
		{
			if ( String.IsNullOrEmpty( name ) )
				return null;

			if ( Guid.TryParse( name, out var guid ) )
				return await FindAsync( guid, token )
					.ConfigureAwait( false );

			StateObject result;

			using ( var filter = new Filter( ParameterGroup ) )
			{
				filter.Terms.AddTerm(
					ParameterGroup.Parameters.Find( StateObject.Fields.Name ),
					ComparisonOperator.Equal,
					name );

				result = ( await FindAsync( filter, 1, true, token: token )
						.ConfigureAwait( false ) )
					.FirstOrDefault() as StateObject;
			}

			return result;
		}


		/// <summary>
		/// Runs no query: it returns only objects already loaded into this reference and skips any
		/// that are not states.
		/// </summary>
		internal IEnumerable<StateObject> GetLoadedStates()
		{
			return GetLoadedObjects().OfType<StateObject>();
		}


		/// <summary>
		/// A null or empty array gives an empty result. ToArray resolves every GUID before any
		/// search, so one unknown GUID throws ArgumentException, with the GUID in the message, and
		/// no results are returned.
		/// </summary>
		public IEnumerable<StateObject> FindByClasses( params Guid[] classGuids )
		{
			if ( classGuids == null || classGuids.Length == 0 )
				return Array.Empty<StateObject>();

			var classObjects = classGuids.Select( c =>
			{
				var classObject = Classes.Find( c );

				if ( classObject == null )
					throw new ArgumentException(
						String.Format(
							SelroLia.DOCs.Resources.Strings.Messages.ClassObjectNotFoundError,
							c ),
						nameof( classObject ) );

				return classObject;
			} ).ToArray();

			// While the master object is changing, or once the objects are loaded, the match runs
			// over the in-memory list instead of the server. This Where is lazy and runs on
			// enumeration, and IsInherit also accepts subclasses of each given class.
			if ( LinkInfo.MasterObject.Changing || Objects.State == LoadState.Loaded )
				return Objects.AsList.Where( ro =>
					classObjects.Any( c => ro.Class.IsInherit( c ) ) );

			var classParameter = ParameterGroup.Parameters
				.Find( SystemParameterType.Class );

			using ( var filter = new Filter( ParameterGroup ) )
			{
				foreach ( var classObject in classObjects )
				{
					// Each class adds an IsInheritFrom term marked Or, so with classes A and B a
					// state matches when its class inherits from A or from B.
					filter.Terms
						.AddTerm( classParameter, ComparisonOperator.IsInheritFrom, classObject )
						.LogicalOperator = LogicalOperator.Or;
				}

				// Eager find.

				return Find( filter ).OfType<StateObject>();
			}
		}


		/// <summary>
		/// Async counterpart of FindByClasses, with the same checks and branches; it takes a plain
		/// array rather than params.
		/// </summary>
		public async ValueTask<IEnumerable<StateObject>> FindByClassesAsync(
			Guid[] classGuids,
			CancellationToken token = default )
		{
			if ( classGuids == null || classGuids.Length == 0 )
				return Array.Empty<StateObject>();

			var classObjects = classGuids.Select( c =>
			{
				var classObject = Classes.Find( c );

				if ( classObject == null )
					throw new ArgumentException(
						String.Format(
							SelroLia.DOCs.Resources.Strings.Messages.ClassObjectNotFoundError,
							c ),
						nameof( classObject ) );

				return classObject;
			} ).ToArray();

			if ( LinkInfo.MasterObject.Changing || Objects.State == LoadState.Loaded )
				return Objects.AsList.Where( ro =>
					classObjects.Any( c => ro.Class.IsInherit( c ) ) );

			var classParameter = ParameterGroup.Parameters
				.Find( SystemParameterType.Class );

			using ( var filter = new Filter( ParameterGroup ) )
			{
				foreach ( var classObject in classObjects )
				{
					filter.Terms
						.AddTerm( classParameter, ComparisonOperator.IsInheritFrom, classObject )
						.LogicalOperator = LogicalOperator.Or;
				}

				// Eager find.

				return ( await FindAsync( filter, token: token )
					.ConfigureAwait( false ) ).OfType<StateObject>();
			}
		}


		/// <summary>
		/// Single-class form. The in-memory branch applies OfType&lt;T&gt; before the inheritance
		/// test, and the server branch uses the one-term Find overload. In both branches, states of
		/// a matching class that are not of type T are dropped without error.
		/// </summary>
		public IEnumerable<T> FindByClass<T>( Guid classGuid )
			where T : StateObject
		{
			var classObject = Classes.Find( classGuid );

			if ( classObject == null )
				throw new ArgumentException(
					String.Format(
						SelroLia.DOCs.Resources.Strings.Messages.ClassObjectNotFoundError,
						classGuid ),
					nameof( classObject ) );

			if ( LinkInfo.MasterObject.Changing || Objects.State == LoadState.Loaded )
				return Objects.AsList.OfType<T>().Where( ro => ro.Class.IsInherit( classObject ) );

			return Find( ParameterGroup.Parameters
					.Find( SystemParameterType.Class ),
					ComparisonOperator.IsInheritFrom,
					classObject )
				.OfType<T>();
		}


		/// <summary>
		/// Async counterpart of FindByClass&lt;T&gt;, with the same check and the same two
		/// branches.
		/// </summary>
		public async ValueTask<IEnumerable<T>> FindByClassAsync<T>(
			Guid classGuid,
			CancellationToken token = default )
			where T : StateObject
		{
			var classObject = Classes.Find( classGuid );

			if ( classObject == null )
				throw new ArgumentException(
					String.Format(
						SelroLia.DOCs.Resources.Strings.Messages.ClassObjectNotFoundError,
						classGuid ),
					nameof( classObject ) );

			if ( LinkInfo.MasterObject.Changing || Objects.State == LoadState.Loaded )
				return Objects.AsList.OfType<T>().Where( ro => ro.Class.IsInherit( classObject ) );

			return ( await FindAsync( ParameterGroup.Parameters
					.Find( SystemParameterType.Class ),
						ComparisonOperator.IsInheritFrom,
						classObject,
						token )
					.ConfigureAwait( false ) )
				.OfType<T>();
		}


		/// <summary>
		/// Same lookup, with every state type accepted.
		/// </summary>
		public IEnumerable<StateObject> FindByClass( Guid classGuid )
		{
			return FindByClass<StateObject>( classGuid );
		}


		/// <summary>
		/// Async form of the untyped lookup.
		/// </summary>
		public ValueTask<IEnumerable<StateObject>> FindByClassAsync(
			Guid classGuid,
			CancellationToken token = default )
		{
			return FindByClassAsync<StateObject>( classGuid, token );
		}


		/// <summary>
		/// A class that is not a StateType gives null. The flags are tested in a fixed order and
		/// the first true one wins, so a class with both IsAgreement and IsWork set gets an
		/// AgreementObject. A StateType with no flag set gets a plain StateObject.
		/// </summary>
		protected override StateObject CreateReferenceObjectForClass( ClassObject classObject )
		{
			if ( !( classObject is StateType stateClassObject ) )
				return null;

			if ( stateClassObject.IsAgreement )
				return new AgreementObject( this );

			if ( stateClassObject.IsDelayOf )
				return new DelayOfObject( this );

			if ( stateClassObject.IsDelayTo )
				return new DelayToObject( this );

			if ( stateClassObject.IsDelivery )
				return new DeliveryObject( this );

			if ( stateClassObject.IsException )
				return new ExceptionObject( this );

			if ( stateClassObject.IsMacros )
				return new MacrosObject( this );

			if ( stateClassObject.IsProcessInitiation )
				return new ProcessInitiationObject( this );

			if ( stateClassObject.IsStandby )
				return new StandbyObject( this );

			if ( stateClassObject.IsWork )
				return new WorkObject( this );

			if ( stateClassObject.IsSign )
				return new SignObject( this );

			if ( stateClassObject.IsSummator )
				return new SummatorObject( this );

			if ( stateClassObject.IsParametrization )
				return new ParametrizationObject( this );

			if ( stateClassObject.IsCreatingObject )
				return new CreatingObject( this );

			if ( stateClassObject.IsStageChanging )
				return new StageChangingObject( this );

			if ( stateClassObject.IsWaitAction )
				return new WaitActionObject( this );

			if ( stateClassObject.IsWaitNotification )
				return new WaitNotificationObject( this );

			if ( stateClassObject.IsConditionBranching )
				return new ConditionBranchingObject( this );

			if ( stateClassObject.IsComplexConditionBranching )
				return new ComplexConditionBranchingObject( this );

			if ( stateClassObject.IsClientSideMacros )
				return new ClientSideMacrosObject( this );

			if ( stateClassObject.IsChangingAccess )
				return new ChangingAccessObject( this );

			if ( stateClassObject.IsTrackingObject )
				return new TrackingObject( this );

			return new StateObject( this );
		}


		/// <summary>
		/// Rewrites this reference's own LoadSettings for one class. An unknown GUID gives a null
		/// class, which leaves the settings cleared and empty.
		/// </summary>
		internal void SetLoadSettings( Guid classGuid )
		{
			var stateClassObject = Classes.Find( classGuid );

			SetStateLoadSettings( LoadSettings, stateClassObject );
		}


		/// <summary>
		/// Clearing comes first so that nothing from a previous kind remains. Kinds with no branch
		/// here, such as Delivery, Exception or Sign, end with empty settings. The branch order
		/// keeps the same relative precedence as CreateReferenceObjectForClass.
		/// </summary>
		internal static void SetStateLoadSettings( LoadSettings loadSettings, StateType stateClassObject )
		{
			loadSettings.Clear();

			if ( stateClassObject == null )
				return;

			if ( stateClassObject.IsAgreement )
			{
				loadSettings.AddParameters(
					AgreementObject.Fields.Text,
					AgreementObject.Fields.Duration,
					AgreementObject.Fields.DurationException,
					AgreementObject.Fields.GlobalDuration,
					AgreementObject.Fields.GlobalDurationException );

				loadSettings.AddRelation( AgreementObject.Relations.Sender )
					.TakeStaticReference();

				var macroSettings = loadSettings.AddRelation( AgreementObject.Relations.Macro );
				macroSettings.TakeStaticReference();
				// The macro reference is not loaded in full; its methods are enough to call them.
				macroSettings.StaticReferenceSettings = StaticReferenceLoadSettings.ForbidFullLoading;

				loadSettings.CheckLink( AgreementObject.Relations.Documents );
			}
			else if ( stateClassObject.IsDelayOf )
			{
				loadSettings.AddParameters(
					DelayOfObject.Fields.Duration );
			}
			else if ( stateClassObject.IsDelayTo )
			{
				loadSettings.AddParameters(
					DelayToObject.Fields.DateAndTime );
			}
			else if ( stateClassObject.IsMacros )
			{
				loadSettings.AddParameters(
					MacrosObject.Fields.Method );

				loadSettings.AddRelation( MacrosObject.Relations.Macros )
					.TakeStaticReference();
			}
			else if ( stateClassObject.IsProcessInitiation )
			{
				loadSettings.AddParameters(
					ProcessInitiationObject.Fields.Text,
					ProcessInitiationObject.Fields.IsWait,
					ProcessInitiationObject.Fields.IndependentRun,
					ProcessInitiationObject.Fields.UsingRoles );

				loadSettings.AddRelation( ProcessInitiationObject.Relations.Sender )
					.TakeStaticReference();

				// The procedure relation gets the minimal procedure settings that
				// ProcedureLoadSettings.FillMin defines.
				ProcedureLoadSettings.FillMin( loadSettings.AddRelation( ProcessInitiationObject.Relations.Procedure ) );
			}
			else if ( stateClassObject.IsStandby )
			{
				// The second key here is the Method field key from MacrosObject, not a key from
				// StandbyObject.
				loadSettings.AddParameters(
					StandbyObject.Fields.MaxStandbyTime,
					MacrosObject.Fields.Method );

				loadSettings.AddRelation( StandbyObject.Relations.Macro )
					.TakeStaticReference();
			}
			else if ( stateClassObject.IsWork )
			{
				loadSettings.AddParameters(
					WorkObject.Fields.Text,
					WorkObject.Fields.CustomAccept,
					WorkObject.Fields.ReUseExecutor,
					WorkObject.Fields.UsingRoles,
					WorkObject.Fields.CheckExecutorType,
					WorkObject.Fields.CancelBranch,
					WorkObject.Fields.ExecuterProvider,
					WorkObject.Fields.NoExecutorException,
					WorkObject.Fields.Duration,
					WorkObject.Fields.DurationException,
					WorkObject.Fields.GlobalDuration,
					WorkObject.Fields.GlobalDurationException );

				loadSettings.AddRelation( WorkObject.Relations.Sender )
					.TakeStaticReference();

				// Same macro pattern as for agreement states: the static reference is taken, but
				// full loading of it is forbidden.
				var macroSettings = loadSettings.AddRelation( WorkObject.Relations.Macro );
				macroSettings.TakeStaticReference();
				macroSettings.StaticReferenceSettings = StaticReferenceLoadSettings.ForbidFullLoading;

				loadSettings.CheckLink( WorkObject.Relations.Documents );
			}
			else if ( stateClassObject.IsSummator )
			{
				loadSettings.AddParameters(
					SummatorObject.Fields.IsWait,
					SummatorObject.Fields.Splitter,
					SummatorObject.Fields.Duration,
					SummatorObject.Fields.DurationException );
			}
			else if ( stateClassObject.IsWaitAction )
			{
				loadSettings.AddParameters(
					WaitActionObject.Fields.Duration,
					WaitActionObject.Fields.DurationException );
			}
			else if ( stateClassObject.IsWaitNotification )
			{
				loadSettings.AddParameters(
					WaitNotificationObject.Fields.Duration,
					WaitNotificationObject.Fields.DurationException );
			}
			else if ( stateClassObject.IsConditionBranching )
			{
				loadSettings.AddParameters(
					ConditionBranchingObject.Fields.ConditionString,
					ConditionBranchingObject.Fields.DefaultBranch,
					ConditionBranchingObject.Fields.NoObjectsAction );
			}
			else if ( stateClassObject.IsComplexConditionBranching )
			{
				loadSettings.AddParameters(
					ComplexConditionBranchingObject.Fields.EntryPoint,
					ComplexConditionBranchingObject.Fields.DefaultBranch );

				// Complex branching loads its macro the same way, with full loading forbidden.
				var macroSettings = loadSettings.AddRelation( ComplexConditionBranchingObject.Relations.Macro );
				macroSettings.TakeStaticReference();
				macroSettings.StaticReferenceSettings = StaticReferenceLoadSettings.ForbidFullLoading;
			}
			else if ( stateClassObject.IsClientSideMacros )
			{
				loadSettings.AddRelation( ClientSideMacrosObject.Relations.Sender )
					.TakeStaticReference();

				// For client-side macros the related macro is MacroForParameters, and it also has
				// full loading forbidden.
				var macroSettings = loadSettings.AddRelation( ClientSideMacrosObject.Relations.MacroForParameters );
				macroSettings.TakeStaticReference();
				macroSettings.StaticReferenceSettings = StaticReferenceLoadSettings.ForbidFullLoading;

				loadSettings.CheckLink( ClientSideMacrosObject.Relations.Documents );
			}
		}


		/// <summary>
		/// Only adds settings and never clears them. An empty GUID adds nothing. Classes are
		/// matched by exact key, not by inheritance, so a class derived from Work adds nothing.
		/// eventName must equal "Enter" exactly, ordinal and case-sensitive, for the procedure
		/// settings to change.
		/// </summary>
		internal static void SetProcessLoadSettings( Guid classGuid, LoadSettings loadSettings, LoadSettings procedureLoadSettings, string eventName )
		{
			if ( classGuid == Guid.Empty )
				return;

			if ( classGuid == StateTypes.Keys.Agreement )
			{
				if ( eventName == "Enter" )
					procedureLoadSettings.AddRelation( ProcedureReferenceObject.RelationKeys.ProcedureStates )
						.CheckLink( AgreementObject.Relations.Documents );
			}
			else if ( classGuid == StateTypes.Keys.ProcessInitiation )
			{
				if ( eventName == "Enter" )
				{
					procedureLoadSettings
						.AddParameters(
							ProcedureReferenceObject.FieldKeys.RunCondition,
							ProcedureReferenceObject.FieldKeys.DontReRunOnObjects,
							ProcedureReferenceObject.FieldKeys.TaskSendMode );

					// Process initiation also loads, on the procedure's states, the WorkObject
					// executor-check and cancel-branch fields.
					procedureLoadSettings.AddRelation( ProcedureReferenceObject.RelationKeys.ProcedureStates )
						.AddParameters(
							WorkObject.Fields.CheckExecutorType,
							WorkObject.Fields.CancelBranch );
				}
			}
			else if ( classGuid == StateTypes.Keys.Work )
			{
				if ( eventName == "Enter" )
				{
					ProcedureLoadSettings
						.FillStatesParameters( procedureLoadSettings
							.AddRelation( ProcedureReferenceObject.RelationKeys.ProcedureStates ) );
				}
			}
			else if ( classGuid == StateTypes.Keys.ClientSideMacros )
			{
				if ( eventName == "Enter" )
				{
					procedureLoadSettings.AddRelation( ProcedureReferenceObject.RelationKeys.ProcedureStates )
						.CheckLink( ClientSideMacrosObject.Relations.Documents );
				}
			}
			else if ( classGuid == StateTypes.Keys.End )
			{
				// Only the End branch writes to loadSettings rather than procedureLoadSettings,
				// and it does so for any event name.
				loadSettings.AddRelation( Processes.ProcessReferenceObject.Relations.ParentActiveAction );
			}
		}

		#endregion
	}
}
