/*
 * Declares how a named synchronization operation is logged, either for one dependency or for a
 * pair of project elements. Each overload takes a fromSupervisor flag and an optional save set
 * that defaults to null.
 */
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.References.Dependencies;
using SelroLia.DOCs.References.ProjectManagement;

namespace SelroLia.DOCs.Model.Operations.Synchronization
{
    public interface ISynchronizationLogger
    {
        void LogSynchronizationOperation(string name, DependencyObject dependency, bool fromSupervisor, ReferenceObjectSaveSet saveSet = null);
        void LogSynchronizationOperation(string name, ProjectElement task1, ProjectElement task2, bool fromSupervisor, ReferenceObjectSaveSet saveSet = null);
    }
}
