/*
 * Computes the residual resources workload as the planned minus the actual resources summary, both
 * taken from the project's ProjectManager, and returns 0 without one.
 */
namespace SelroLia.DOCs.References.ProjectManagement.Parameters
{
	using Model.Parameters;
	using Model.Structure;

	public class SummaryResidualResourcesWorkLoadParameter : SummaryResourcesWorkLoadParameter
	{
		public SummaryResidualResourcesWorkLoadParameter(ParameterCollection owner, ParameterInfo info)
			: base(owner, info)
		{
		}

		protected override double GetValue(ProjectElement ownerElement)
		{
			ProjectManager projectManager;

			lock (SyncRoot)
			{
				projectManager = ownerElement.Project?.ProjectManager;
			}

            if (projectManager != null)
            {
                // The two values come from separate calls and nothing clamps the difference, so
                // planned 12 with actual 15 gives -3.
                var plan = projectManager.GetResourcesSummaryWorkload(ownerElement, WorkloadType.SummaryPlannedResources);
                var actual = projectManager.GetResourcesSummaryWorkload(ownerElement, WorkloadType.SummaryActualResources);

                return plan - actual;
            }

            return 0;
		}
	}
}
