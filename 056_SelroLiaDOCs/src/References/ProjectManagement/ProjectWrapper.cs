/*
 * Presents a Project through the IProject interface on top of the shared task wrapper, forwarding
 * each project setting to the wrapped Project unchanged.
 */
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.Model.ResourcesUsed;
using SelroLia.DOCs.Model.Types;

namespace SelroLia.DOCs.References.ProjectManagement
{
	internal class ProjectWrapper : TaskWrapper, IProject
	{
		public ProjectWrapper(Project project, DependencyTree owner)
			: base(project, owner)
		{
		}

		/// <summary>
		/// Casts the base task back to Project; every property below reads through this cast.
		/// </summary>
		public Project Task => base.Task as Project;

		public bool PlanInDays => Task.PlanInDays;

		public Unit PlanStepUnit => Task.PlanStepUnit;
		public bool CalcTimeByResources => Task.CalcTimeByResources;
		public PlanInDaysCalculationMode PlanInDaysCalculationMode => Task.PlanInDaysCalculationMode;
		public ResourcesManager ResourcesManager => Task.ResourcesManager;
	}
}
