/*
 * Base for link collisions that fixes them as non-critical in the Links category, leaving text,
 * type and solutions to subclasses.
 */
using SelroLia.DOCs.References.ProjectManagement;

namespace SelroLia.DOCs.Model.ProjectManagement.Collisions
{
	abstract class LinkCollision : Collision
	{
		/// <summary>
		/// slaveTask defaults to null, so single-task collisions pass only the master.
		/// </summary>
		public LinkCollision( ProjectElement masterTask, ProjectElement slaveTask = null )
			: base( masterTask, slaveTask )
		{
		}

		public override bool IsCritical
		{
			get { return false; }
		}

		public override CollisionCategories CollisionCategory
		{
			get { return CollisionCategories.Links; }
		}
	}
}
