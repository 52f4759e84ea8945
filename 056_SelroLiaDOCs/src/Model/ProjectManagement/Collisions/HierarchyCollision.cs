/*
 * Raises a critical collision in the Hierarchy category between a master and a slave task. Both
 * tasks go into its message, and RepairHierachy is the single solution offered.
 */
using System.Collections.Generic;

using SelroLia.DOCs.Model.ProjectManagement;
using Texts = SelroLia.DOCs.Resources.ProjectManagement.Texts;
using SelroLia.DOCs.References.ProjectManagement;

namespace SelroLia.DOCs.Model.ProjectManagement.Collisions
{
	class HierarchyCollision : Collision
	{
		public HierarchyCollision( ProjectElement masterTask, ProjectElement slaveTask )
			: base( masterTask, slaveTask )
		{
		}

		public override bool IsCritical
		{
			// Always critical, unlike the link and marker collisions, which return false.
			get { return true; }
		}

		public override string Text
		{
			// Master fills the first placeholder and Slave the second.
			get { return string.Format( Texts.HierarchyFailureBetweenTasks, Master, Slave ); }
		}

		public override string CollisionType
		{
			get { return Texts.HierarchyFailure; }
		}

		public override CollisionCategories CollisionCategory
		{
			get { return CollisionCategories.Hierarchy; }
		}

		public override IEnumerable<SolutionType> GetSolutions()
		{
			yield return SolutionType.RepairHierachy;
		}
	}
}
