using System.Threading.Tasks;

using SelroLia.DOCs.Resources.ProjectManagement;
using SelroLia.DOCs.Resources.Strings;

using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.GlobalParameters;
using SelroLia.DOCs.Model.Structure;

using SelroLia.DOCs.References;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.Model.Operations.Copy;

namespace SelroLia.DOCs.Model.Operations.Synchronization.SyncObject
{
    /// <summary>
    /// Дочерний элемент синхронизации. Если это не Task, его не может не быть в дереве объектов (с учетом фильтра)
    /// </summary>
    public class SynchronizationObject
    {
        /// <summary>
        /// Дочерний элемент синхронизации. Если это не Task, его не может не быть в дереве объектов (с учетом фильтра)
        /// </summary>
        public SynchronizationObject(ProjectElement sourceElement, bool isSupervisor, ProjectElement linkedElement)
        {
            // All three values are stored as given, with no null check; linkedElement may be null
            // and can be set later.
            SourceElement = sourceElement;
            LinkedElement = linkedElement;
            IsSupervisor = isSupervisor;
        }

        /// <summary>
        /// Это Supervisor. Не являются объекты типа Milestone и Category
        /// </summary>
        public bool IsSupervisor { get; private set; }

        /// <summary>
        /// Read-only after construction, while LinkedElement and Parent stay settable.
        /// </summary>
        public ProjectElement SourceElement { get; private set; }

        /// <summary>
        /// Задача, внедренная в проект
        /// </summary>
        public ProjectElement LinkedElement { get; set; }

        /// <summary>
        /// Родительский объект синхронизации (Task) для поиска задачи в Linked
        /// </summary>
        public SynchronizationObject Parent { get; set; }
    }
}
