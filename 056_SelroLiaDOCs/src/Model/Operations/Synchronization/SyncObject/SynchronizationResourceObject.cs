using System.Collections.Generic;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.References.ProjectManagement;

namespace SelroLia.DOCs.Model.Operations.Synchronization.SyncObject
{
    /// <summary>
    /// Отображаемый объект ResourcesUsed для SourceElement или LinkedElement, который необходимо показать пользователю
    /// </summary>
    public class SynchronizationResourceObject
    {
        /// <summary>
        /// Отображаемый объект ResourcesUsed для SourceElement или LinkedElement, который необходимо показать пользователю
        /// </summary>
        public SynchronizationResourceObject(ReferenceObject resource, List<ReferenceObject> path)
        {
            // Path is kept as the given list, not copied, so later changes to it are visible here.
            Resource = resource;
            Path = path;
        }

        public ReferenceObject Resource { get; private set; }

        public List<ReferenceObject> Path { get; private set; }

        /// <summary>
        /// Родительский ресурс
        /// </summary>
        public SynchronizationResourceObject Parent { get; set; }
    }
}
