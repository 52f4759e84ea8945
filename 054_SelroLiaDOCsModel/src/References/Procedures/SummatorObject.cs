/*
 * A procedure step that can hold an active action until the other branches of its process are
 * done. Its settings are typed parameters read from ParameterValues by the Guid keys in Fields,
 * and its calendar is a link keyed by Relations.Calendar. When IsWait is on, every step change of
 * an active action in the process runs OnActiveActionStepChange. That method calls Exit on the
 * single action waiting here once no other action can still reach this step and no transition
 * event is pending for the waiting action.
 */
using System;
using System.Linq;

using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.Calendar;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal;
using SelroLia.DOCs.Model.Processes.Objects;

namespace SelroLia.DOCs.Model.References.Procedures
{
	public class SummatorObject : StateObject
	{
		#region Вложенные типы

		/// <summary>
		/// Guid keys for the parameter properties below; `new` hides the base class's Fields.
		/// </summary>
		public new class Fields
		{
			public static readonly Guid IsWait = new Guid( "20a1a828-bb27-48ea-bd95-b92ce59f18c2" );
			public static readonly Guid Splitter = new Guid( "7d753f96-114c-4201-84f6-7441899fed61" );
			public static readonly Guid Duration = new Guid( "f0cb80ee-752d-4d24-af3e-d88a1f3e7684" );
			public static readonly Guid DurationException = new Guid( "08e5e5c9-b966-4186-89a5-da242abf84f4" );
		}

		public new static class Relations
		{
			public static readonly Guid Calendar = new Guid( "187ce987-4fe0-4f12-96da-3f4ad765c2aa" );
		}

		#endregion

		#region Конструкторы

		internal SummatorObject( StateReference reference )
			: base( reference )
		{
		}

		#endregion

		#region Свойства

		public BooleanParameter IsWait
		{
			get { return (BooleanParameter) ParameterValues[Fields.IsWait]; }
		}


		public GuidParameter Splitter
		{
			get { return (GuidParameter) ParameterValues[Fields.Splitter]; }
		}


		public DurationParameter Duration
		{
			get { return (DurationParameter) ParameterValues[Fields.Duration]; }
		}


		public GuidParameter DurationException
		{
			get { return (GuidParameter) ParameterValues[Fields.DurationException]; }
		}


		public CalendarReferenceObject Calendar
		{
			get { return GetObject( Relations.Calendar ) as CalendarReferenceObject; }
			set { SetLinkedObject( Relations.Calendar, value ); }
		}

		#endregion

		#region Свойства

		/// <summary>
		/// Reads the same Calendar link as the Calendar property, but through the
		/// storage-linked-object extension.
		/// </summary>
		public CalendarReferenceObject StorageCalendar
		{
			get { return ReferenceObjectLinksExtensions.GetStorageLinkedObject<CalendarReferenceObject>( this, Relations.Calendar ); }
		}

		#endregion

		#region Методы

		protected override Type GetActiveActionDataType()
		{
			return typeof( ActiveActionAndBlockData );
		}


		/// <summary>
		/// The step supports a duration only while IsWait is on.
		/// </summary>
		public override bool SupportDuration => IsWait;


		internal override void OnActiveActionStepChange( ActiveActionReferenceObject sender, ActiveActionReferenceObject owner )
		{
			base.OnActiveActionStepChange( sender, owner );

			// A summator that does not wait adds nothing to the base handling.
			if ( !IsWait )
				return;

			var summatorGuid = Guid;

			// An action that has just moved onto this summator does not trigger the release check.
			if ( sender.StepGuid.Value == summatorGuid )
				return;

			var senderActionsList = sender.StorageProcess.StorageActiveActions;

			var senderActions = senderActionsList.Where(
				aa => aa.StepGuid.Value == summatorGuid
			).ToArray();

			// Goes on only if exactly one active action in the process sits at this step; with
			// zero or several, it does nothing.
			if ( senderActions.Length != 1 )
				return;

			var ownerData = owner.GetData<ActiveActionAndBlockData>();

			// Ways from the sender's step to this summator, filtered by Skip against the
			// transitions recorded in the owner's data.
			var ways = ProcedureExtension.FindWay( OwnerProcedure, sender.StepGuid.Value, this );
			var validWays = ProcedureExtension.Skip( ways, ownerData.Transitions );

			// If the sender can still arrive here, the waiting action stays.
			if ( ProcedureExtension.IsValid( validWays ) )
				return;

			// Leaves out the sender and the waiting action so that only the remaining branches are
			// checked.
			var otherSenderActionsList = senderActionsList.Where(
				aa => aa != sender && aa != senderActions[0]
			).ToArray();

			// If any remaining branch still has a valid way here, the action keeps waiting.
			if ( otherSenderActionsList.Length > 0 && otherSenderActionsList.Any(
				    aa => ProcedureExtension.IsValid(
						ProcedureExtension.Skip(
							ProcedureExtension.FindWay(
								OwnerProcedure,
								aa.StepGuid.Value,
								this ),
							ownerData.Transitions ) ) ) )
			{
				return;
			}

			var activeActionGuid = senderActions[0].Guid;

			var tasks = new ProcessServerTaskManager( Reference.Connection )
				.GetTasks(
					sender.StorageProcess.Guid,
					typeof( RaiseEventTaskAction ) );

			// A queued RaiseEventTaskAction with TransitionContextData for the waiting action will
			// move it anyway, so it is not released here.
			if ( tasks.Any( t =>
			{
				var data = ( t.Action as RaiseEventTaskAction )?.Data;

				return data != null
				       && data.ActiveActionGuid == activeActionGuid
				       && data is TransitionContextData;
			} ) )
			{
				return;
			}

			Exit( senderActions[0] );
		}

		#endregion
	}
}
