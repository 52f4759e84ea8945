/*
 * Routes task operations for a process to one of two channels, chosen by the process's
 * TaskSendMode: mail tasks through the connection's DOCs mail account, or assignments through
 * AssignmentManager. Any other mode raises NotSupportedException. When no process object is given,
 * cancellation goes to both channels, because the mode cannot be read. The class also converts
 * between a state-to-user map and a flat NextUserInfo list by Guids, rebuilds the event context
 * needed to replan a task from exception data, and tests whether the current user is an executor
 * in an executing status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.Assignments;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.ProcessActions;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Processes.Assignment.Extensions;
using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Mail;
using SelroLia.DOCs.Model.Processes.Mail.Data;
using SelroLia.DOCs.Model.Processes.Events.Handlers;

namespace SelroLia.DOCs.Model.Processes.Objects
{
    public static class TaskManager
    {
        /// <summary>
        /// Returns false when the action is not attached to a stored process. The two modes test
        /// different things. In mail mode, any task returned for the action counts. In assignment
        /// mode, the result is true only if the current user is an executor of the returned
        /// assignment with an executing status; a null assignment also gives false through the
        /// extension below.
        /// </summary>
        public static bool HasExecutingProcessActionTasks(ProcessActionReferenceObject processAction)
        {
            if (processAction == null)
            {
                throw new ArgumentNullException("processAction");
            }

            ProcessReferenceObject process = processAction.StorageProcess;

            if (process == null)
            {
                return false;
            }

            ServerConnection connection = processAction.Reference.Connection;
            ReferencesStorage storage = processAction.Reference.Storage;
            Guid processActionGuid = processAction.Guid;
            bool hasExecutingProcessActionTasks;

            switch (process.TaskSendMode)
            {
                case TaskSendMode.MailTasks:
                    hasExecutingProcessActionTasks = connection.Mail.DOCsAccount.GetProcessActionTasks(processActionGuid, true, storage).Count > 0;
                    break;

                case TaskSendMode.Assignments:
                    hasExecutingProcessActionTasks = AssignmentManager.GetProcessActionTask(connection, process.Guid, processActionGuid, true).IsCurrentUserExecuting();
                    break;

                default:
                    throw new NotSupportedException(process.TaskSendMode.EnumToString());
            }

            return hasExecutingProcessActionTasks;
        }

        /// <summary>
        /// processGuid is passed separately from process so that tasks can still be cancelled when
        /// the process object is null; in that case both channels are cancelled.
        /// </summary>
        internal static void CancelProcessTasks(ServerConnection connection, ProcessReferenceObject process, Guid processGuid)
        {
            if (process == null)
            {
                connection.Mail.DOCsAccount.CancelProcessTasks(processGuid);
                AssignmentManager.CancelProcessTasks(connection, processGuid);
            }
            else
            {
                switch (process.TaskSendMode)
                {
                    case TaskSendMode.MailTasks:
                        connection.Mail.DOCsAccount.CancelProcessTasks(processGuid);
                        break;

                    case TaskSendMode.Assignments:
                        AssignmentManager.CancelProcessTasks(connection, processGuid);
                        break;

                    default:
                        throw new NotSupportedException(process.TaskSendMode.EnumToString());
                }
            }
        }

        /// <summary>
        /// detailedFormat and detailedDescription are used only in assignment mode. With a
        /// description, the assignments are fetched and cancelled at once through CancelInternal so
        /// the text is attached. Without one, or in mail mode, the asynchronous cancel is used.
        /// </summary>
        internal static void CancelProcessActionTasksAsync(ServerConnection connection, ProcessReferenceObject process, Guid processActionGuid, DescriptionFormatType detailedFormat = DescriptionFormatType.Text, string detailedDescription = null)
        {
            if (process == null)
            {
                connection.Mail.DOCsAccount.CancelProcessActionTasksAsync(processActionGuid);
                AssignmentManager.CancelProcessActionTasksAsync(connection, processActionGuid);
            }
            else
            {
                switch (process.TaskSendMode)
                {
                    case TaskSendMode.MailTasks:
                        connection.Mail.DOCsAccount.CancelProcessActionTasksAsync(processActionGuid);
                        break;

                    case TaskSendMode.Assignments:
                        // A null description selects the asynchronous path. An empty string is not
                        // null, so it still goes through CancelInternal.
                        if (detailedDescription != null)
                        {
                            ProcessAssignmentReferenceObject.CancelInternal(AssignmentManager.GetProcessActionTasks(connection, processActionGuid, true), detailedFormat, detailedDescription);
                        }
                        else
                        {
                            AssignmentManager.CancelProcessActionTasksAsync(connection, processActionGuid);
                        }

                        break;

                    default:
                        throw new NotSupportedException(process.TaskSendMode.EnumToString());
                }
            }
        }

        /// <summary>
        /// Same routing as the single-Guid overload, applied to a set of process actions. In the
        /// descriptive branch, Guid.Empty is passed in place of a process Guid when the assignments
        /// are looked up.
        /// </summary>
        internal static void CancelProcessActionTasksAsync(ServerConnection connection, ProcessReferenceObject process, IEnumerable<Guid> processActionGuids, DescriptionFormatType detailedFormat = DescriptionFormatType.Text, string detailedDescription = null)
        {
            if (process == null)
            {
                connection.Mail.DOCsAccount.CancelProcessActionTasksAsync(processActionGuids);
                AssignmentManager.CancelProcessActionTasksAsync(connection, processActionGuids);
            }
            else
            {
                switch (process.TaskSendMode)
                {
                    case TaskSendMode.MailTasks:
                        connection.Mail.DOCsAccount.CancelProcessActionTasksAsync(processActionGuids);
                        break;

                    case TaskSendMode.Assignments:
                        if (detailedDescription != null)
                        {
                            ProcessAssignmentReferenceObject.CancelInternal(AssignmentManager.GetProcessActionTasks(connection, Guid.Empty, processActionGuids, true), detailedFormat, detailedDescription);
                        }
                        else
                        {
                            AssignmentManager.CancelProcessActionTasksAsync(connection, processActionGuids);
                        }

                        break;

                    default:
                        throw new NotSupportedException(process.TaskSendMode.EnumToString());
                }
            }
        }

        /// <summary>
        /// A null or empty map yields null, not an empty list. Pairs with a null state or null user
        /// are dropped. For example, {A→u1, B→null} gives one NextUserInfo(A.Guid, u1.Guid).
        /// </summary>
        public static List<NextUserInfo> SerializeNextUsers(Dictionary<StateObject, User> usersMap)
        {
            if (usersMap.IsNullOrEmpty())
            {
                return null;
            }

            return usersMap
                .Where(p => p.Key != null && p.Value != null)
                .Select(p => new NextUserInfo(p.Key.Guid, p.Value.Guid))
                .ToList();
        }

        /// <summary>
        /// Inverse of SerializeNextUsers, resolved against the given procedure. Entries whose state
        /// Guid is not found in the procedure, or whose user Guid does not resolve to a User, are
        /// skipped silently. The result is never null but may be empty.
        /// </summary>
        public static Dictionary<StateObject, User> DeserializeNextUsers(ProcedureReferenceObject procedure, IEnumerable<NextUserInfo> nextUsers)
        {
            if (procedure == null)
            {
                throw new ArgumentNullException("procedure");
            }
            else if (nextUsers == null)
            {
                throw new ArgumentNullException("nextUsers");
            }

            Dictionary<StateObject, User> users = new Dictionary<StateObject, User>();
            UserReference userReference = procedure.Reference.Connection.References.Users;

            foreach (NextUserInfo nextUser in nextUsers)
            {
                StateObject state = procedure.FindState(nextUser.State);

                if (state != null)
                {
                    if (userReference.Find(nextUser.User) is User user)
                    {
                        // The indexer overwrites, so if the same state appears twice, the last
                        // resolvable user wins.
                        users[state] = user;
                    }
                }
            }

            return users;
        }

        /// <summary>
        /// Returns false, with nothing changed, when the action's state is not user-decided.
        /// Otherwise the result comes from the EventsManager.Mail helper matching the send mode,
        /// for both mail tasks and assignments.
        /// </summary>
        public static bool ChangeTaskEndDate(ActiveActionReferenceObject activeAction, DateTime? endDate)
        {
            if (activeAction == null)
            {
                throw new ArgumentNullException("activeAction");
            }
            else if (!(activeAction.TryGetState() ?? throw new ArgumentException("TryGetState")).IsUserDecides)
            {
                return false;
            }

            var process = activeAction.StorageProcess ?? throw new ArgumentException("StorageProcess");
            bool changed;

            switch (process.TaskSendMode)
            {
                case TaskSendMode.MailTasks:
                    changed = EventsManager.Mail.ChangeMailTaskEndDate(activeAction, endDate);
                    break;

                case TaskSendMode.Assignments:
                    changed = EventsManager.Mail.ChangeAssignmentEndDate(activeAction, endDate);
                    break;

                default:
                    throw new NotSupportedException(process.TaskSendMode.EnumToString());
            }

            return changed;
        }

        /// <summary>
        /// Succeeds only when the mail data has both an active action and a state, and the action's
        /// data is ActiveActionExceptionData wrapping ProcessActionContextData. If any link is
        /// missing, every out value is set to null and false is returned.
        /// </summary>
        internal static bool TryProcessReplanTaskData(ProcessMailData mailData, out EventContext context, out StateContextData contextData, out StateObject relativeState, out ActiveActionReferenceObject relativeActiveAction)
        {
            var activeAction = mailData.ActiveAction;
            var state = mailData.State;
            ActiveActionExceptionData exceptionData;
            ProcessActionContextData relativeData;

            if (activeAction == null || state == null || (exceptionData = (activeAction.GetData() as ActiveActionExceptionData)) == null || (relativeData = (exceptionData.Data as ProcessActionContextData)) == null)
            {
                context = null;
                contextData = null;
                relativeState = null;
                relativeActiveAction = null;
                return false;
            }

            relativeActiveAction = relativeData.ActiveAction;
            // This is an explicit cast, so a referenced object that is not a StateObject throws
            // InvalidCastException rather than returning false.
            relativeState = (StateObject)exceptionData.Data.ReferenceObject;
            // The rebuilt context targets the related state and its active action, not the active
            // action carried by the mail data.
            contextData = new StateContextData(relativeState, relativeActiveAction);
            context = new EventContext(relativeState, contextData);
            return true;
        }

        /// <summary>
        /// Executors recorded at runtime on relativeData take priority. Only when that collection
        /// is empty are executors computed again for the related state within the active action's
        /// stored process.
        /// </summary>
        internal static ICollection<User> GetExecutors(EventContext context, ActiveActionReferenceObject activeAction, StateObject relativeState, ActiveActionData relativeData)
        {
            ICollection<User> executors = relativeData.GetRuntimeExecutors();

            if (executors.Count == 0)
            {
                executors = EventHandlerHelper.GetExecutors(context, relativeState, activeAction.StorageProcess);
            }

            return executors;
        }

        /// <summary>
        /// A null task gives false. Otherwise the result is true only if some executor entry is the
        /// connection's current user and that entry's status is one of
        /// DOCsAccountExtensions.ExecutingStatuses.
        /// </summary>
        public static bool IsCurrentUserExecuting(this ProcessMailTask mailTask)
        {
            if (mailTask == null)
            {
                return false;
            }

            var currentUser = mailTask.Account.Connection.ClientView.GetUser();

            return mailTask.Executors.Any(e => e.User == currentUser && DOCsAccountExtensions.ExecutingStatuses.Contains(e.Status));
        }

        /// <summary>
        /// The assignment counterpart: it compares StorageExecutor with the current user and checks
        /// Status.Value against AssignmentManager.ExecutingStatuses. A null assignment gives false.
        /// </summary>
        public static bool IsCurrentUserExecuting(this ProcessAssignmentReferenceObject assignment)
        {
            if (assignment == null)
            {
                return false;
            }

            var currentUser = assignment.Reference.Connection.ClientView.GetUser();

            return assignment.Executors.AsList.Any(e => e.StorageExecutor == currentUser && AssignmentManager.ExecutingStatuses.Contains(e.Status.Value));
        }
    }
}
