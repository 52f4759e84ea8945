namespace SelroLia.DOCs.References.ProjectManagement.Parameters
{
    using Model.Parameters;
    using Model.Structure;

    /// <summary>
    ///     Параметр, отображающий объем фактических ресурсов.
    /// </summary>
    public class SummaryActualWorkLoadParameter : ProjectSummaryParameter
    {
        /// <summary>
        ///     Параметр, отображающий объем фактических ресурсов.
        /// </summary>
        /// <param name="owner">Коллекция параметров.</param>
        /// <param name="info">Описатель параметра.</param>
        public SummaryActualWorkLoadParameter(ParameterCollection owner, ParameterInfo info) : base(owner, info)
        {
        }

        /// <summary>
        ///     Получение признака доступности параметра только для чтения.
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

            // Only the lookup of the project manager is held under SyncRoot. The summary
            // calculation itself runs outside the lock.
            lock (SyncRoot)
            {
                projectManager = ownerElement.Project?.ProjectManager;
            }

            // Gives 0 when the element has no project or manager. This goes through
            // GetSummaryWorkload, not the GetResourcesSummaryWorkload call used by
            // SummaryActualResourcesWorkLoadParameter.
            return projectManager == null ? 0 : projectManager.GetSummaryWorkload(ownerElement, WorkloadType.SummaryActualResources);
        }
    }
}
