/*
 * Reports an element's summary workload as a read-only value. It calls
 * ProjectManager.GetSummaryWorkload with WorkloadType.SummaryPlannedResources, not the
 * GetResourcesSummaryWorkload call used by the resource summary parameters.
 */
namespace SelroLia.DOCs.References.ProjectManagement.Parameters
{
    using Model.Parameters;
    using Model.Structure;

    public class SummaryWorkLoadParameter: ProjectSummaryParameter
    {
        public SummaryWorkLoadParameter(ParameterCollection owner, ParameterInfo info) : base(owner, info)
        {
        }

        /// <summary>
        /// The parameter is always read-only: Value has no setter here and is recomputed through
        /// GetValue on each read.
        /// </summary>
        public override bool IsReadOnly => true;

        /// <summary>
        ///     Получение или установка значения параметра.
        /// </summary>
        public override double Value => ((double) GetValue());

        /// <summary>
        ///     Получение значения параметра.
        /// </summary>
        /// <param name="ownerElement">Проектный элемент, которому принадлежит параметр.</param>
        /// <returns>Значения параметра.</returns>
        protected override double GetValue(ProjectElement ownerElement)
        {
            ProjectManager projectManager;

            // Only the manager lookup is locked; an element without a project or manager gets 0,
            // and ProgressParameter then receives 0 for this value.
            lock (SyncRoot)
            {
                projectManager = ownerElement.Project?.ProjectManager;
            }

            return projectManager == null ? 0 : projectManager.GetSummaryWorkload(ownerElement, WorkloadType.SummaryPlannedResources);
        }
    }
}
