/*
 * Declares a synchronization command whose calls chain through their parameter types. The elements
 * returned by GetSynchronizedElements feed GetSynchronizedObjects. The SynchronizationObject items
 * it returns feed DoWork, together with the ProjectManager, progress reporting, logger and dialog
 * services. AfterExecute takes no arguments.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Model.Operations.Common;
using SelroLia.DOCs.Model.Operations.Synchronization.SyncObject;
using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.References.ProjectManagement;

namespace SelroLia.DOCs.Model.Operations.Synchronization
{
    public interface ISynchronizationCommandLogic : ISynchronizationCommandLogicBase
    {
        ProjectAccesses Access { get; }

        IEnumerable<ProjectElement> GetSynchronizedElements(IEnumerable<ProjectElement> selectedElements, IUserInteractionService userInteractionService);

        IEnumerable<SynchronizationObject> GetSynchronizedObjects(IEnumerable<ProjectElement> synchronizedElements);

        void DoWork(ProjectManager projectManager, IEnumerable<SynchronizationObject> synchronizedObjects, IWaitingService waitingService, ISynchronizationLogger logger,
            IUserInteractionService userInteractionService);

        void AfterExecute();
    }
}
