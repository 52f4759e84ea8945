/*
 * Describes a project as a task, since it extends ITask, and adds planning settings: whether
 * planning is in days, the plan step unit, the day rounding mode, whether time comes from
 * resources, and its resource manager.
 */
using SelroLia.DOCs.Model.ProjectManagement.Collisions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Measures;
using SelroLia.DOCs.Model.References.Measures.Quantities;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.Model.ResourcesUsed;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.WorkTime;
using SelroLia.DOCs.Utils;

namespace SelroLia.DOCs.Model.Types
{
	public interface IProject : ITask
	{
		bool PlanInDays { get; }

		Unit PlanStepUnit { get; }

		bool CalcTimeByResources { get; }

		PlanInDaysCalculationMode PlanInDaysCalculationMode { get; }

		ResourcesManager ResourcesManager { get; }
	}
}
