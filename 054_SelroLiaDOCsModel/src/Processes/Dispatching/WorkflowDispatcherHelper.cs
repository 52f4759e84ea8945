/*
 * Extracts the guid of the active process action from a server task, its processes action or its
 * event context data, returning Guid.Empty whenever no such action can be found.
 */
using System;
using SelroLia.DOCs.Model.Notification.ServerTasks;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Data.Internal;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Processes.Objects.Exceptions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Data;

namespace SelroLia.DOCs.Model.Processes.Dispatching
{
    static class WorkflowDispatcherHelper
    {
        public static Guid GetActiveActionGuid(this ServerTask task)
        {
            if (task.Action is ProcessesTaskAction action)
                return GetActiveActionGuid(action);

            // A task whose action is not a processes action has no active action.
            return Guid.Empty; 
        }

        public static Guid GetActiveActionGuid(this ProcessesTaskAction action)
        {
            return GetActiveActionGuid(action.Data);
        }

        public static Guid GetActiveActionGuid(this EventContextData contextData)
        {
            ProcessActionContextData activeContextData = null;
            // A plain action context is used directly, while exception and executor-registration
            // contexts carry it in SubData; any other context type, or an exception context whose
            // SubData is of another type, yields Guid.Empty.
            if (contextData is ProcessActionContextData context)
            {
                activeContextData = context;
            }
            else if (contextData is ExceptionContextData exContext)
            {
                activeContextData = exContext.SubData as ProcessActionContextData;
            }
            else if (contextData is RegisterExecutorActionData resumeContext)
            {
                activeContextData = resumeContext.SubData;
            }

            return activeContextData?.ActiveActionGuid ?? Guid.Empty;
        }
    }
}
