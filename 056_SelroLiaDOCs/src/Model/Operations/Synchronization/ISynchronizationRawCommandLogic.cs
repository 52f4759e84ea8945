using System.Collections.Generic;
using SelroLia.DOCs.References.ProjectManagement;

namespace SelroLia.DOCs.Model.Operations.Synchronization
{
    /// <summary>
    /// Логика команд синхронизации задач с задачами.
    /// Принимает данные для синхронизации в виде списка, в котором задачи представлены в классе ProjectElement.
    /// </summary>
    public interface ISynchronizationRawCommandLogic : ISynchronizationCommandLogicBase
    {
        /// <summary>
        /// Runs the whole command in one call on the raw ProjectElement selection, unlike the
        /// staged ISynchronizationCommandLogic.
        /// </summary>
        bool Execute(IEnumerable<ProjectElement> selectedElements);
    }
}
