/*
 * Defines the link collisions: a task without a linked object, and two date synchronization
 * failures between a task and its sync task. The sync variants share a base that maps Master and
 * Slave onto Supervisor and Subordinate roles. LinkSubordinateCollision treats the slave as
 * subordinate, and LinkSupervisorCollision treats it as supervisor. Each sync variant may put a
 * date-setting option first and then appends the base options.
 */
using System.Collections.Generic;

using Texts = SelroLia.DOCs.Resources.ProjectManagement.Texts;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.Model.Types;

namespace SelroLia.DOCs.Model.ProjectManagement.Collisions
{
	class LinkAbsenceCollision : LinkCollision
	{
		/// <summary>
		/// Takes one task, so the slave stays null through LinkCollision's default.
		/// </summary>
		public LinkAbsenceCollision( ProjectElement task )
			: base( task )
		{
		}

		public override string Text
		{
			get { return string.Format( Texts.TaskHasNotLinkedObject, Master ); }
		}

		public override string CollisionType
		{
			get { return Texts.TaskLinkedObjectAbsence; }
		}

		public override IEnumerable<SolutionType> GetSolutions()
		{
			// Yields choosing a linked object first, then editing in the property dialog.
			yield return SolutionType.SelectLinkedObject;
			yield return SolutionType.EditTaskInPropertyDialog;
		}
	}

	abstract class LinkSyncCollision : LinkCollision
	{
		protected LinkSyncCollision( ProjectElement masterTask, ProjectElement slaveTask )
			: base( masterTask, slaveTask )
		{
		}

		public override IEnumerable<SolutionType> GetSolutions()
		{
			yield return SolutionType.GoToSlaveObject;
			yield return SolutionType.EditTaskInPropertyDialog;
		}

		private static bool IsProject( ITask task )
		{
			return task is Project;
		}

		/// <summary>
		/// Each subclass binds these to Master or Slave, which sets both the message argument order
		/// and which task the date check in GetSolutions inspects.
		/// </summary>
		public abstract ITask Subordinate { get; }
		public abstract ITask Supervisor { get; }
	}

	class LinkSubordinateCollision : LinkSyncCollision
	{
		public LinkSubordinateCollision( ProjectElement task, ProjectElement syncTask )
			: base( task, syncTask )
		{
		}

		public override string CollisionType
		{
			get { return Texts.SubordinateDatesFailure; }
		}

		public override ITask Subordinate
		{
			get { return Slave; }
		}

		public override ITask Supervisor
		{
			get { return Master; }
		}

		public override string Text
		{
			get { return string.Format( Texts.SyncronizationSubordinateDatesFailureBetween, Supervisor, Subordinate ); }
		}

		public override IEnumerable<SolutionType> GetSolutions()
		{
			// Offered unless the subordinate is a control point with an unfixed start; for
			// example, a control point with StartFixed true still gets it.
			if( !Subordinate.Class.IsControlPoint || Subordinate.StartFixed )
				yield return SolutionType.SetSupervisorDates;

			// The base options follow, so the date option, when present, comes first.
			foreach( var solutionType in base.GetSolutions() )
			{
				yield return solutionType;
			}
		}
	}

	class LinkSupervisorCollision : LinkSyncCollision
	{
		public LinkSupervisorCollision( ProjectElement task, ProjectElement syncTask )
			: base( task, syncTask )
		{
		}

		public override string CollisionType
		{
			get { return Texts.SupervisorDatesFailure; }
		}

		public override ITask Subordinate
		{
			get { return Master; }
		}

		public override ITask Supervisor
		{
			get { return Slave; }
		}

		public override string Text
		{
			// Subordinate is the master here, so the master task fills the first placeholder and
			// the slave the second.
			get { return string.Format( Texts.SyncronizationSupervisorDatesFailureBetween, Subordinate, Supervisor ); }
		}

		public override IEnumerable<SolutionType> GetSolutions()
		{
			// Same condition as in the subordinate case, but here it inspects the master task,
			// which plays the subordinate.
			if( !Subordinate.Class.IsControlPoint || Subordinate.StartFixed )
				yield return SolutionType.SetSubordinateDates;

			foreach( var solutionType in base.GetSolutions() )
			{
				yield return solutionType;
			}
		}
	}
}
