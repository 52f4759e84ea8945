/*
 * Raises a non-critical Hierarchy collision on a single task. Its message combines that task with
 * Texts.Task in the milestone text, and it offers four remedies.
 */
using System.Collections.Generic;

using Texts = SelroLia.DOCs.Resources.ProjectManagement.Texts;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.Model.ProjectManagement;

namespace SelroLia.DOCs.Model.ProjectManagement.Collisions
{
	class MarkerCollision : Collision
	{
		/// <summary>
		/// There is no second task, so the slave is passed as null explicitly.
		/// </summary>
		public MarkerCollision( ProjectElement task )
			: base( task, null )
		{
		}

		public override bool IsCritical
		{
			get { return false; }
		}

		public override string Text
		{
			get { return string.Format( Texts.MilestoneCanNotContainsChildren, Master, Texts.Task ); }
		}

		public override string CollisionType
		{
			get { return Texts.Milestone; }
		}

		public override CollisionCategories CollisionCategory
		{
			get { return CollisionCategories.Hierarchy; }
		}

		public override IEnumerable<SolutionType> GetSolutions()
		{
			// The solutions come in a fixed order, starting with unchecking the marker and ending
			// with the property dialog.
			yield return SolutionType.UncheckMarker;
			yield return SolutionType.SetChildrenAsMarkers;
			yield return SolutionType.RemoveMarkerChildren;
			yield return SolutionType.EditTaskInPropertyDialog;
		}
	}
}
