/*
 * Reports an element's actual resources workload summary by asking the project's ProjectManager
 * with WorkloadType.SummaryActualResources. An element without a project or manager gets 0.
 */
namespace SelroLia.DOCs.References.ProjectManagement.Parameters
{
    using Model.Parameters;
    using Model.Structure;

    public class SummaryActualResourcesWorkLoadParameter : SummaryResourcesWorkLoadParameter
    {
        public SummaryActualResourcesWorkLoadParameter(ParameterCollection owner, ParameterInfo info)
            : base(owner, info)
        {
        }

        protected override double GetValue(ProjectElement ownerElement)
        {
            ProjectManager projectManager;

            // Only the lookup of the manager runs under SyncRoot; the workload calculation itself
            // runs outside the lock.
            lock (SyncRoot)
            {
                projectManager = ownerElement.Project?.ProjectManager;
            }

            return projectManager == null ? 0 :
                   projectManager.GetResourcesSummaryWorkload(ownerElement, WorkloadType.SummaryActualResources);
        }
    }
}
