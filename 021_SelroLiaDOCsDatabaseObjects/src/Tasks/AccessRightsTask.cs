/*
 * Represents a queued access-rights refresh job as a server task whose parameters must be
 * AccessRightsTaskParams, and decides how it relates to other queued jobs. CanBeReplacedBy reports
 * whether another task already covers this one's work, and for users-reference tasks it also
 * copies this task's users into the other task. CanBeMergedWith reports whether two tasks with the
 * same command can be combined. Equals and GetHashCode compare the parameter values, so identical
 * requests count as duplicates.
 */
using System.Collections.Generic;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;

namespace SelroLia.DOCs.DatabaseObjects.Tasks
{
    /// <summary>
    /// The debugger display shows the task marker, the marker count and the main parameters, which
    /// lets queued duplicates be spotted without expanding the object.
    /// </summary>
    [DebuggerDisplay("[#{TaskMarker}:{TaskMarkers.Count}] {AccessRightsTaskParams.TaskKind}: user:{AccessRightsTaskParams.UserID}, ref:{AccessRightsTaskParams.ReferenceID}, obj:{AccessRightsTaskParams.ObjectID}, w/o:{AccessRightsTaskParams.WithObjects}, stage:{AccessRightsTaskParams.StageID}")]
    public class AccessRightsTask : ServerTask, IServerTask
    {
        /// <summary>
        /// The as-cast returns null when TaskParams holds another type. SetTaskParams rejects such
        /// values, so every parameter read below assumes the cast succeeded.
        /// </summary>
        public AccessRightsTaskParams AccessRightsTaskParams { get { return TaskParams as AccessRightsTaskParams; } }

        /// <summary>
        /// Each constructor passes its arguments unchanged to the matching ServerTask constructor,
        /// so the overloads differ only in delegate shape, state, cancellation and creation
        /// options.
        /// </summary>
        public AccessRightsTask(ServerTaskParams taskParams, Action action) : base(taskParams, action)
        {
        }

        public AccessRightsTask(ServerTaskParams taskParams, Action<object?> action, object? state) : base(taskParams, action, state)
        {
        }

        public AccessRightsTask(ServerTaskParams taskParams, Action action, TaskCreationOptions creationOptions) : base(taskParams, action, creationOptions)
        {
        }

        public AccessRightsTask(ServerTaskParams taskParams, Action action, CancellationToken cancellationToken) : base(taskParams, action, cancellationToken)
        {
        }

        public AccessRightsTask(ServerTaskParams taskParams, Action<object?> action, object? state, TaskCreationOptions creationOptions) : base(taskParams, action, state, creationOptions)
        {
        }

        public AccessRightsTask(ServerTaskParams taskParams, Action<object?> action, object? state, CancellationToken cancellationToken) : base(taskParams, action, state, cancellationToken)
        {
        }

        public AccessRightsTask(ServerTaskParams taskParams, Action action, CancellationToken cancellationToken, TaskCreationOptions creationOptions) : base(taskParams, action, cancellationToken, creationOptions)
        {
        }

        public AccessRightsTask(ServerTaskParams taskParams, Action<object?> action, object? state, CancellationToken cancellationToken, TaskCreationOptions creationOptions) : base(taskParams, action, state, cancellationToken, creationOptions)
        {
        }

        public override bool CanExecute => base.CanExecute;

        /// <summary>
        /// Невозможность использования записи прав other при наличии этой записи
        /// </summary>
        public override bool CanBeReplacedBy(IServerTask other)
        {
            // A non-access-rights task, or this task itself, can never replace this task.
            AccessRightsTask otherTask = other as AccessRightsTask;
            if (ReferenceEquals(this, other) || otherTask is null)
            {
                return false;
            }
            // user reference
            if (AccessRightsTaskParams.TaskKind == AccessRightsTaskKind.RefreshUserReference)
            {
                // For RefreshUserReference, a covering task is a full cache refresh, or a refresh
                // of all references or of the same reference whose WithObjects is at least this
                // task's value. A users-reference refresh also covers it when that task's user
                // list contains this user.
                if (otherTask.AccessRightsTaskParams.TaskKind == AccessRightsTaskKind.RefreshCache) // Полный update кэша, приоритет
                    return true;
                if (otherTask.AccessRightsTaskParams.TaskKind == AccessRightsTaskKind.RefreshReferences &&
                    AccessRightsTaskParams.WithObjects <= otherTask.AccessRightsTaskParams.WithObjects) // Обновить кэш по всем справочникам для пользователя
                    return true;
                if (otherTask.AccessRightsTaskParams.TaskKind == AccessRightsTaskKind.RefreshReference &&
                    AccessRightsTaskParams.ReferenceID == otherTask.AccessRightsTaskParams.ReferenceID &&
                    AccessRightsTaskParams.WithObjects <= otherTask.AccessRightsTaskParams.WithObjects) // Обновить кэш для справочника для пользователя
                    return true;

                if (otherTask.AccessRightsTaskParams.TaskKind == AccessRightsTaskKind.RefreshUsersReference &&
                    AccessRightsTaskParams.ReferenceID == otherTask.AccessRightsTaskParams.ReferenceID &&
                    AccessRightsTaskParams.WithObjects <= otherTask.AccessRightsTaskParams.WithObjects &&
                    otherTask.AccessRightsTaskParams.UserIDs != null && 
                    otherTask.AccessRightsTaskParams.UserIDs.Contains(AccessRightsTaskParams.UserID)
                    )
                {
                    return true;
                }
            }
            // user object
            if (AccessRightsTaskParams.TaskKind == AccessRightsTaskKind.RefreshUserObject)
            {
                // For RefreshUserObject, most broader kinds cover it only when their WithObjects
                // is greater than zero. RefreshUserObjects needs the same user and reference but
                // does not check WithObjects.
                if (otherTask.AccessRightsTaskParams.TaskKind == AccessRightsTaskKind.RefreshCache) // Полный update кэша, приоритет
                    return true;
                if (otherTask.AccessRightsTaskParams.TaskKind == AccessRightsTaskKind.RefreshReferences &&
                    otherTask.AccessRightsTaskParams.WithObjects > 0) // Обновить кэш по всем справочникам для пользователя
                    return true;
                if (otherTask.AccessRightsTaskParams.TaskKind == AccessRightsTaskKind.RefreshReference &&
                    otherTask.AccessRightsTaskParams.ReferenceID == AccessRightsTaskParams.ReferenceID &&
                    otherTask.AccessRightsTaskParams.WithObjects > 0) // Обновить кэш для справочника для пользователя
                    return true;
                if (otherTask.AccessRightsTaskParams.TaskKind == AccessRightsTaskKind.RefreshUsersReference &&
                    otherTask.AccessRightsTaskParams.ReferenceID == AccessRightsTaskParams.ReferenceID &&
                    otherTask.AccessRightsTaskParams.WithObjects > 0 &&
                    otherTask.AccessRightsTaskParams.UserIDs != null &&
                    otherTask.AccessRightsTaskParams.UserIDs.Contains(AccessRightsTaskParams.UserID))
                    return true;

                if (otherTask.AccessRightsTaskParams.TaskKind == AccessRightsTaskKind.RefreshUserReferences &&
                    otherTask.AccessRightsTaskParams.UserID == AccessRightsTaskParams.UserID &&
                    otherTask.AccessRightsTaskParams.WithObjects > 0)
                    return true;

                if (otherTask.AccessRightsTaskParams.TaskKind == AccessRightsTaskKind.RefreshUserObjects &&
                    otherTask.AccessRightsTaskParams.UserID == AccessRightsTaskParams.UserID &&
                    otherTask.AccessRightsTaskParams.ReferenceID == AccessRightsTaskParams.ReferenceID)
                    return true;

                if (otherTask.AccessRightsTaskParams.TaskKind == AccessRightsTaskKind.RefreshUserReference &&
                    otherTask.AccessRightsTaskParams.UserID == AccessRightsTaskParams.UserID &&
                    otherTask.AccessRightsTaskParams.ReferenceID == AccessRightsTaskParams.ReferenceID &&
                    otherTask.AccessRightsTaskParams.WithObjects > 0)
                    return true;

                // This branch accepts a users-reference task by comparing the two WithObjects
                // values rather than requiring a positive value. For example, with 0 on both sides
                // the earlier users-reference branch fails, but this one succeeds if the user is
                // listed.
                if (otherTask.AccessRightsTaskParams.TaskKind == AccessRightsTaskKind.RefreshUsersReference &&
                    AccessRightsTaskParams.ReferenceID == otherTask.AccessRightsTaskParams.ReferenceID &&
                    AccessRightsTaskParams.WithObjects <= otherTask.AccessRightsTaskParams.WithObjects &&
                    otherTask.AccessRightsTaskParams.UserIDs != null && 
                    otherTask.AccessRightsTaskParams.UserIDs.Contains(AccessRightsTaskParams.UserID)
                    )
                {
                    return true;
                }
            }
            //---------------------------------------------------------------
            //  references
            //---------------------------------------------------------------
            // Для одиночной ссылки на справочник
            if (AccessRightsTaskParams.TaskKind == AccessRightsTaskKind.RefreshReference)
            {
                // For RefreshReference, only a full cache refresh, or a broader or same-reference
                // refresh with at least this task's WithObjects, covers it. User-specific tasks
                // never do.
                if (otherTask.AccessRightsTaskParams.TaskKind == AccessRightsTaskKind.RefreshCache) // Полный update кэша, приоритет
                    return true;
                if (otherTask.AccessRightsTaskParams.TaskKind == AccessRightsTaskKind.RefreshReferences &&
                    AccessRightsTaskParams.WithObjects <= otherTask.AccessRightsTaskParams.WithObjects) // Обновить кэш по всем справочникам
                    return true;
                if (otherTask.AccessRightsTaskParams.TaskKind == AccessRightsTaskKind.RefreshReference &&
                    AccessRightsTaskParams.ReferenceID == otherTask.AccessRightsTaskParams.ReferenceID && 
                    AccessRightsTaskParams.WithObjects <= otherTask.AccessRightsTaskParams.WithObjects) // Обновить кэш для справочника 
                    return true;
            }

            // all referecences
            if (AccessRightsTaskParams.TaskKind == AccessRightsTaskKind.RefreshUsersReference)
            {
                if (otherTask.AccessRightsTaskParams.TaskKind == AccessRightsTaskKind.RefreshCache) // Полный update кэша, приоритет
                    return true;
                if (otherTask.AccessRightsTaskParams.TaskKind == AccessRightsTaskKind.RefreshReferences &&
                    AccessRightsTaskParams.WithObjects <= otherTask.AccessRightsTaskParams.WithObjects) // Обновить кэш по всем справочникам
                    return true;
                if (otherTask.AccessRightsTaskParams.TaskKind == AccessRightsTaskKind.RefreshReference &&
                    AccessRightsTaskParams.ReferenceID == otherTask.AccessRightsTaskParams.ReferenceID && 
                    AccessRightsTaskParams.WithObjects <= otherTask.AccessRightsTaskParams.WithObjects) // Обновить кэш для справочника 
                    return true;

                // Two users-reference tasks for the same reference are treated as one. Before
                // returning true, this task's users are appended to the other task's list, so
                // dropping this task loses no user.
                if (otherTask.AccessRightsTaskParams.TaskKind == AccessRightsTaskKind.RefreshUsersReference && 
                    AccessRightsTaskParams.ReferenceID == otherTask.AccessRightsTaskParams.ReferenceID &&
                    AccessRightsTaskParams.WithObjects <= otherTask.AccessRightsTaskParams.WithObjects)
                {
                    // Both lists are created when null so that FindAll and AddRange below cannot
                    // fail. This also changes the stored parameters of both tasks.
                    AccessRightsTaskParams.UserIDs = AccessRightsTaskParams.UserIDs ?? new List<int>();
                    otherTask.AccessRightsTaskParams.UserIDs = otherTask.AccessRightsTaskParams.UserIDs ?? new List<int>();

                    // Only users missing from the other list are added. For example, this list
                    // [1,2,3] and other list [2,5] leave the other list as [2,5,1,3]. Duplicates
                    // already inside this list are copied as they are.
                    var mergue = AccessRightsTaskParams.UserIDs.FindAll(u => !otherTask.AccessRightsTaskParams.UserIDs.Contains(u));
                    otherTask.AccessRightsTaskParams.UserIDs.AddRange(mergue);
                    return true;
                }
            }

            //---------------------------------------------------------------
            //  stages
            //---------------------------------------------------------------
            if (AccessRightsTaskParams.TaskKind == AccessRightsTaskKind.RefreshStage)
            {
                // For RefreshStage, a full cache refresh or any RefreshStages task covers it.
                // Neither check compares StageID.
                if (otherTask.AccessRightsTaskParams.TaskKind == AccessRightsTaskKind.RefreshCache) // Полный update кэша всех подзапросов, приоритет
                    return true;
                  
                if (otherTask.AccessRightsTaskParams.TaskKind == AccessRightsTaskKind.RefreshStages) // Обновить кэш для стадий
                    return true;
            }
            // Any task kind not handled above is never replaced.
            return false;
        }

        /// <summary>
        /// Возможность объединить эту задачу с другой в одну при наличии этой записи
        /// </summary>
        public override bool CanBeMergedWith(IServerTask other)
        {
            // As with replacement, a task never merges with itself or with a non-access-rights
            // task.
            AccessRightsTask otherTask = other as AccessRightsTask;
            if (ReferenceEquals(this, other) || otherTask is null)
            {
                return false;
            }
            // Tasks from different commands are never merged, whatever their kinds.
            if (AccessRightsTaskParams.CommandID != otherTask.AccessRightsTaskParams.CommandID)
            {
                return false;
            }
            // Для одиночной ссылки на справочник
            if (AccessRightsTaskParams.TaskKind == AccessRightsTaskKind.RefreshUserReference)
            {
                // Only this task's kind is checked here. The other task may be of any kind, as
                // long as its ReferenceID and WithObjects match exactly.
                if (AccessRightsTaskParams.ReferenceID == otherTask.AccessRightsTaskParams.ReferenceID &&
                    AccessRightsTaskParams.WithObjects == otherTask.AccessRightsTaskParams.WithObjects) // Обновить кэш для справочника для пользователя
                    return true;
            }

            // для стадии
            if (AccessRightsTaskParams.TaskKind == AccessRightsTaskKind.RefreshStage)
            {
                // A stage task merges with every access-rights task of the same command, without
                // checking the other task's kind or stage.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Accepts only AccessRightsTaskParams. A null value or any other parameter type throws
        /// before the base class stores anything, which keeps the cast property above from
        /// returning null.
        /// </summary>
        protected override void SetTaskParams(ServerTaskParams taskParams)
        {
            if (!(taskParams is AccessRightsTaskParams))
            {
                throw new ArgumentNullException($"{nameof(taskParams)} as {nameof(AccessRightsTaskParams)}== null");
            }
            base.SetTaskParams(taskParams);
        }

        /// <summary>
        /// Embeds the parameter object's own string form between a marker prefix and closing hash,
        /// for logs.
        /// </summary>
        public override string ToString()
        {
            return $"#task-{TaskMarker}: {AccessRightsTaskParams}#";
        }

        /// <summary>
        /// Two tasks are equal when their kind and scalar parameters match, their ObjectIDs sets
        /// are equal, and their UserIDs lists hold the same number of items and the same distinct
        /// values.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (!(obj is AccessRightsTask t))
                return false;

            // The kind is compared first, so tasks of different kinds are unequal even when every
            // other parameter matches.
            if (AccessRightsTaskParams.TaskKind != t.AccessRightsTaskParams.TaskKind)
                return false;

            var result = AccessRightsTaskParams.CommandID == t.AccessRightsTaskParams.CommandID &&
                        AccessRightsTaskParams.UserID == t.AccessRightsTaskParams.UserID &&
                        AccessRightsTaskParams.ReferenceID == t.AccessRightsTaskParams.ReferenceID &&
                        AccessRightsTaskParams.WithObjects == t.AccessRightsTaskParams.WithObjects &&
                        AccessRightsTaskParams.StageID == t.AccessRightsTaskParams.StageID &&
                        AccessRightsTaskParams.ObjectIDs.SetEquals(t.AccessRightsTaskParams.ObjectIDs);
            if (!result)
            {
                return result;
            }

            // A null user list equals only another null list. An empty list does not equal null,
            // because only the second check applies.
            if (AccessRightsTaskParams.UserIDs is null && t.AccessRightsTaskParams.UserIDs is null)
            {
                return true;
            }
            if (AccessRightsTaskParams.UserIDs is null || t.AccessRightsTaskParams.UserIDs is null)
            {
                return false;
            }
            // The count check makes duplicates matter while order does not. For example, [1,2] and
            // [2,1] are equal, [1,2] and [1,1,2] are not, yet [1,1,2] and [1,2,2] are equal.
            return AccessRightsTaskParams.UserIDs.Count == t.AccessRightsTaskParams.UserIDs.Count && new HashSet<int>(AccessRightsTaskParams.UserIDs).SetEquals(t.AccessRightsTaskParams.UserIDs);
        }

        /// <summary>
        /// The parts are combined with XOR, and most are shifted right first. The hash uses only
        /// the ObjectIDs count and leaves out TaskKind and UserIDs, so tasks that Equals treats as
        /// equal always get the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            // For an int, GetHashCode returns the value itself, so shifting right by 24 discards
            // small values. For example, UserID 1000 gives 1000 >> 24 = 0, and such users add
            // nothing to the hash.
            return AccessRightsTaskParams.CommandID.GetHashCode() ^
                   (AccessRightsTaskParams.UserID.GetHashCode() >> 24) ^
                   (AccessRightsTaskParams.ReferenceID.GetHashCode() >> 16) ^
                   (AccessRightsTaskParams.ObjectIDs.Count.GetHashCode() >> 8) ^
                   (AccessRightsTaskParams.WithObjects.GetHashCode() >> 4) ^
                   AccessRightsTaskParams.StageID.GetHashCode();
        }

        /// <summary>
        /// The explicit interface member forwards to the class's own RunSynchronously, so callers
        /// holding only an IServerTask can run the task on the current thread.
        /// </summary>
        void IServerTask.RunSynchronously()
        {
            RunSynchronously();
        }
    }
}
