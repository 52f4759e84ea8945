/*
 * Reports an element's planned resources workload summary from the project's ProjectManager, using
 * GetResourcesSummaryWorkload with WorkloadType.SummaryPlannedResources. ProgressParameter reads
 * this value as a weight and treats values at or below zero as zero.
 */
namespace SelroLia.DOCs.References.ProjectManagement.Parameters
{
    using Model.Parameters;
    using Model.Structure;

    public class SummaryPlannedResourcesWorkLoadParameter : SummaryResourcesWorkLoadParameter
    {
        public SummaryPlannedResourcesWorkLoadParameter(ParameterCollection owner, ParameterInfo info)
            : base(owner, info)
        {
        }

        /// <summary>
        ///     Получение значения параметра.
        /// </summary>
        /// <param name="ownerElement">Проектный элемент, которому принадлежит параметр.</param>
        /// <returns>Значения параметра.</returns>
        protected override double GetValue(ProjectElement ownerElement)
        {
            ProjectManager projectManager;

            // The lock covers only reading the manager reference, and the value is 0 when either
            // the project or its manager is missing.
            lock (SyncRoot)
			{
                projectManager = ownerElement.Project?.ProjectManager;
            }

            return projectManager == null ? 0 : projectManager.GetResourcesSummaryWorkload(ownerElement, WorkloadType.SummaryPlannedResources);
        }
    }
}
