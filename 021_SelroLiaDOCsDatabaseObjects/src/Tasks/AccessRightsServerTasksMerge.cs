/*
 * Collapses a batch of access-rights tasks into one broader task when the batch is large. Merge
 * looks only at the first task's kind: more than ten RefreshUserReference tasks become one
 * RefreshReference task, and more than ten RefreshStage tasks become one RefreshStages task. Any
 * other batch comes back unchanged as a new list. The replacement task takes on the markers of
 * every task it absorbs, so the original work can still be traced through it.
 */
using System.Collections.Generic;
using System;
using System.Linq;

namespace SelroLia.DOCs.DatabaseObjects.Tasks
{
    public class AccessRightsServerTasksMerge : ServerTasksMerge
    {
        /// <summary>
        /// Single shared instance; Merge works only with locals, so no state is carried between
        /// calls.
        /// </summary>
        public static AccessRightsServerTasksMerge Service { get; } = new AccessRightsServerTasksMerge();

        public override bool Supported(IServerTask other)
        {
            // A null, a task of another type, or an access-rights task without parameters is not
            // supported.
            return other is AccessRightsTask { AccessRightsTaskParams: not null };
        }

        public override List<IServerTask> Merge(List<IServerTask> tasks)
        {
            // Works on a copy, so clearing the result below never empties the caller's list; an
            // empty or one-element batch has nothing to merge and is returned as is.
            List<IServerTask> result = new List<IServerTask>(tasks);
            if (tasks.Count < 2)
            {
                return result;
            }

            // Database, command and reference come from the first task only. The lambdas below use
            // hard casts, so every element must be an AccessRightsTask.
            var task = (tasks[0] as AccessRightsTask) ?? throw new InvalidOperationException(nameof(tasks));
            // сбросить все RefreshUserReference  в один
            if (task.AccessRightsTaskParams.TaskKind == AccessRightsTaskKind.RefreshUserReference && tasks.Count > 10) // слияние больших аппликативных объемов задач 
            {
                // WithObjects becomes 1 if any absorbed task had a non-zero value, otherwise 0.
                // For example, twelve tasks where one has WithObjects = 2 give 1 and a rating of
                // 100.
                var taskParams = new AccessRightsTaskParams()
                {
                    Database = task.AccessRightsTaskParams.Database,
                    CommandID = task.AccessRightsTaskParams.CommandID,
                    ReferenceID = task.AccessRightsTaskParams.ReferenceID,
                    TaskKind = AccessRightsTaskKind.RefreshReference,
                    WithObjects = tasks.Exists(t => ((AccessRightsTask)t).AccessRightsTaskParams.WithObjects != 0) ? 1 : 0
                };
                // The action refreshes the first task's reference with the object list { -1 }; the
                // lambda captures taskParams and reads it when the task runs.
                AccessRightsTask task2 = new AccessRightsTask(taskParams, () => Gateways.AccessRightsCacheGateway.RefreshUserObjects(taskParams.Database!, taskParams.CommandID, taskParams.ReferenceID, new[] { -1 }, false, false));
                task2.Rating = taskParams.WithObjects == 1 ? 100 : 50;
                // The merged set holds the markers of every input task, including each task's own
                // marker.
                tasks.ForEach(t => task2.TaskMarkers.UnionWith(t.TaskMarkers));
                result.Clear();
                result.Add(task2);
            }
            // сбросить все RefreshStage в одну
            if (task.AccessRightsTaskParams.TaskKind == AccessRightsTaskKind.RefreshStage && tasks.Count > 10) // слияние больших аппликативных объемов задач 
            {
                var taskParams = new AccessRightsTaskParams()
                {
                    Database = task.AccessRightsTaskParams.Database,
                    CommandID = task.AccessRightsTaskParams.CommandID,
                    TaskKind = AccessRightsTaskKind.RefreshStages
                };
                AccessRightsTask task2 = new AccessRightsTask(taskParams, () => Gateways.AccessRightsCacheGateway.RefreshStages(taskParams.Database!, taskParams.CommandID, false, false));
                tasks.ForEach(t => task2.TaskMarkers.UnionWith(t.TaskMarkers));
                // A merged stage task always gets rating 100, whatever the inputs had.
                task2.Rating = 100;
                result.Clear();
                result.Add(task2);
            }

            return result;
        }
    }
}
