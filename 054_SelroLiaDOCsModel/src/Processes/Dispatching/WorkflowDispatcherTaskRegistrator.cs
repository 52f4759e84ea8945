/*
 * Abstract contract for registering a whole collection of server task copies and unregistering a
 * single copy.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Notification.ServerTasks;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal;

namespace SelroLia.DOCs.Model.Processes.Dispatching
{
    internal abstract class WorkflowDispatcherTaskRegistrator
    {
        public abstract void Register(ServerTaskCopyCollection taskCollection);
        public abstract void Unregister(ServerTaskCopy task);
    }
}
