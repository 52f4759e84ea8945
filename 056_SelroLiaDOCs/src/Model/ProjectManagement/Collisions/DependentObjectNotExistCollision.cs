/*
 * Describes a dependency whose other end cannot be found. The message names whichever task is
 * present and the GUID of the missing end, and deleting the dependency is the only remedy offered.
 */
using System.Collections.Generic;

using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.ProjectManagement;
using Texts = SelroLia.DOCs.Resources.ProjectManagement.Texts;

namespace SelroLia.DOCs.Model.ProjectManagement.Collisions
{
	class DependentObjectNotExistCollision : DependencyCollision
	{
		public DependentObjectNotExistCollision( ProjectElement masterTask, ProjectElement slaveTask, IDependency dependency )
			: base( masterTask, slaveTask, dependency, true )
		{
		}

		public override string Text
		{
			get
			{
				// Master is preferred, and Slave is used only when Master is null.
				var projectElement = Master ?? Slave;
				// If the present element is the dependency's master, the missing end is its slave
				// GUID; otherwise the master GUID is reported.
				var dependentGuid = Dependency.MasterTask == projectElement.SystemFields.Guid ? Dependency.SlaveTask : Dependency.MasterTask;
				return string.Format( Texts.TaskDependencyLinkedToNotExistedObject, projectElement, dependentGuid );
			}
		}

		public override IEnumerable<SolutionType> GetSolutions()
		{
			yield return SolutionType.DeleteDependency;
		}
	}
}
