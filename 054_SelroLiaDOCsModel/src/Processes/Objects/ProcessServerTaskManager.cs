/*
 * Loads server tasks for one process by packing the process Guid and an optional action type into
 * ServerTaskLoadSettings and passing them to the inherited GetTasks or GetTasksAsync. An empty
 * process Guid short-circuits to an empty list, so no load is issued for it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Notification.ServerTasks;
using ServerTask = SelroLia.DOCs.Model.Notification.ServerTasks.ServerTask;

namespace SelroLia.DOCs.Model.Processes.Objects
{
    public class ProcessServerTaskManager : ServerTaskManager
    {
        public ProcessServerTaskManager(ServerConnection connection) :
            base(connection)
        {
        }

        /// <summary>
        /// The action filter uses actionType.Name, the short type name without namespace; a null
        /// actionType leaves that filter unset.
        /// </summary>
        public List<ServerTask> GetTasks(Guid processGuid, Type actionType = null)
        {
            if (processGuid == Guid.Empty)
            {
                return new List<ServerTask>();
            }

            var settings = new ServerTaskLoadSettings
            {
                ProcessGuid = processGuid,
                ActionTypeName = actionType?.Name,
            };

            return GetTasks(settings);
        }

        public Task<List<ServerTask>> GetTasksAsync(Guid processGuid, Type actionType = null, CancellationToken token = default)
        {
            if (processGuid == Guid.Empty)
            {
                // This returns an already completed task, so the empty case never reaches the
                // server and never looks at the token.
                return Task.FromResult(new List<ServerTask>());
            }

            var settings = new ServerTaskLoadSettings
            {
                ProcessGuid = processGuid,
                ActionTypeName = actionType?.Name,
            };

            return GetTasksAsync(settings, token);
        }
    }
}
