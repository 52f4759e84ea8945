using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.References.ProjectManagement;

namespace SelroLia.DOCs.Model.Operations.Synchronization.SyncObject
{
    // Элемент - различие
    class SyncDifferenceObject : SynchronizationObject
    {
        /// <summary>
        /// Only forwards to the base constructor; the action and insertion parent are set
        /// afterwards through the properties.
        /// </summary>
        public SyncDifferenceObject(ProjectElement sourceElement, bool isSupervisor, ProjectElement linkedElement) : base(sourceElement, isSupervisor, linkedElement)
        {
            
        }

        /// <summary>
        /// Действие синхронизации
        /// </summary>
        public DecideAction SyncAction { get; set; }

        /// <summary>
        /// Родительский ProjectElement, куда будут вставлены объекты, указанные как SyncAction.Create
        /// </summary>
        public ProjectElement ParentElement { get; set; }
    }
}
