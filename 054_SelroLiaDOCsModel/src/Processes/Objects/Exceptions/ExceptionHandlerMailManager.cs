/*
 * Builds exception notification bodies for workflow processes, delivers them as mail or assignment
 * content, and carries out the resolutions a user can pick for an exception: complete, replan,
 * retry, ignore or terminate. Bodies start as localized text. Newlines become HTML breaks, and
 * when the process has a linked task the task renders the final HTML, otherwise a bare html/body
 * wrapper is used. Each resolution method reads the exception's context data, rewrites and saves
 * the active action's data, unregisters its events, and then moves the process on by exiting or
 * entering a state or running a transition. Replan cancels the old tasks, rebuilds the active
 * action data from serialized extended data, creates a state action, sends the new task, saves,
 * and then updates executors and the duration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Activities.Notifications;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Processes.Assignment.Extensions;
using SelroLia.DOCs.Model.Processes.Dispatching;
using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data.Internal;
using SelroLia.DOCs.Model.Processes.Logs;
using SelroLia.DOCs.Model.Processes.Mail;
using SelroLia.DOCs.Model.Processes.Mail.Data;
using SelroLia.DOCs.Model.Processes.Mail.Extensions;
using SelroLia.DOCs.Model.Processes.Events.Handlers;
using SelroLia.DOCs.Model.Processes.Resources.Strings;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.Assignments;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.References.ProcessActions;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Processes.Objects.Exceptions
{
    /// <summary>
    /// Stateless helpers. Several are extension methods on MailItem, ProcessMailTask and
    /// ProcessAssignmentReferenceObject, and the mail-task or assignment branch is chosen by the
    /// process's TaskSendMode wherever both exist.
    /// </summary>
    internal static class ExceptionHandlerMailManager
    {
        /// <summary>
        /// HTML line break that replaces newlines in bodies; two in a row separate the exception
        /// text from the task information that follows.
        /// </summary>
        public const string BR = "<br/>";

        /// <summary>
        /// The body is inserted without escaping, so it must already be valid HTML.
        /// </summary>
        public static string GetBodyHtml(string body)
        {
            return $"<html><body>{body}</body></html>";
        }

        /// <summary>
        /// Turns newlines into BR, then finds the task linked to the active action according to the
        /// process's send mode and lets that task render the HTML, passing the body plus two breaks
        /// as its lead text. With no process or no task found, the wrapped body is returned
        /// instead; any send mode other than the two handled throws NotSupportedException.
        /// </summary>
        public static string GetBodyWithLinkedTaskInformation(ActiveActionExceptionData data, string body, bool includeComments = true)
        {
            // Done first so both the task-rendered path and the fallback get HTML breaks. Only the
            // exact Environment.NewLine sequence is replaced; on Windows, for example, "\r\n"
            // becomes "<br/>" but a lone "\n" stays as it is.
            body = body.Replace(Environment.NewLine, BR);

            // The 'as' cast gives null for any other context type, and the null-conditional access
            // then leaves process null, which leads straight to the plain fallback.
            ProcessActionContextData contextData = data.Data as ProcessActionContextData;
            ProcessReferenceObject process = contextData?.Process;

            if (process != null)
            {
                switch (process.TaskSendMode)
                {
                    case TaskSendMode.MailTasks:
                        {
                            ReferencesStorage storage = ProcessesReferencesStorage.GetStorage(contextData);
                            // Only the first task returned for the active action is used; an empty
                            // result gives null and falls through to the fallback after break.
                            ProcessMailTask task = data.Connection.Mail.DOCsAccount.GetActiveActionTasks(contextData.ActiveActionGuid, storage).FirstOrDefault();

                            if (task != null)
                            {
                                return task.GetHtmlInformation(body + BR + BR, includeComments);
                            }
                            break;
                        }
                    case TaskSendMode.Assignments:
                        {
                            // Same rule for assignments: a null result from the lookup drops to
                            // the plain wrapped body.
                            ProcessAssignmentReferenceObject task = AssignmentManager.GetActiveActionTask(contextData);

                            if (task != null)
                            {
                                return task.GetHtmlInformation(body + BR + BR, includeComments);
                            }
                            break;
                        }
                    default:
                        throw new NotSupportedException(process.TaskSendMode.EnumToString());
                }
            }

            return GetBodyHtml(body);
        }

        /// <summary>
        /// Returns null, not an empty document, when the exception data or its inner data is
        /// missing, so callers must check for null before using the result.
        /// </summary>
        public static string GetExceptionBodyHtml(ActiveActionExceptionData data)
        {
            if (data?.Data == null)
            {
                return null;
            }

            string body = GetExceptionBody(data.Data.Process, data.Data.ReferenceObject);
            return GetBodyWithLinkedTaskInformation(data, body);
        }

        /// <summary>
        /// The headline text depends on the runtime type of the data object: a StateObject gets the
        /// state message, a BranchObject the transition message, and anything else, including null,
        /// the generic process message.
        /// </summary>
        public static string GetExceptionBody(ProcessReferenceObject process, ReferenceObject dataObject, string description = null)
        {
            string stateExceptionMessage;

            if (dataObject is StateObject)
            {
                stateExceptionMessage = string.Format(Texts.ErrorWhileExecutingProcessToException, process, dataObject);
            }
            else if (dataObject is BranchObject)
            {
                stateExceptionMessage = string.Format(Texts.ErrorWhileExecutingProcessToBranchException, process, dataObject);
            }
            else
            {
                stateExceptionMessage = string.Format(Texts.NativeExceptionTaskSubject, process);
            }

            // Because ?? binds more loosely than +, a null description appends two breaks plus the
            // default description text, while a supplied one is appended as given. An empty string
            // therefore appends nothing and also suppresses the default text.
            string descriptionMessage = description ?? BR + BR + Texts.ExceptionDescriptionBody;
            stateExceptionMessage += descriptionMessage;

            return stateExceptionMessage;
        }

        /// <summary>
        /// Fills a mail item. The body type is always forced to HTML, so plain text with newlines
        /// will not show line breaks. The process is attached as an object attachment only when
        /// given, and the log is attached last.
        /// </summary>
        public static void SetProperties(this MailItem mailItem, string subject, string body, ExceptionWrapper wrapper = null, ProcessReferenceObject process = null)
        {
            if (mailItem == null)
            {
                throw new ArgumentNullException("mailItem");
            }

            mailItem.Subject = subject;
            mailItem.BodyType = MailBodyType.Html;
            mailItem.Body = body;

            if (process != null)
            {
                mailItem.Attachments.Add(new ObjectAttachment(process));
            }

            AddLogAttachment(mailItem, wrapper);
        }

        /// <summary>
        /// Attaches the wrapper's ToString() text as a UTF-8 file named Log.txt backed by an
        /// in-memory stream; a null wrapper adds nothing.
        /// </summary>
        public static void AddLogAttachment(this MailItem mailItem, ExceptionWrapper wrapper)
        {
            if (mailItem == null)
            {
                throw new ArgumentNullException("mailItem");
            }

            if (wrapper == null)
            {
                return;
            }

            // Any failure while building or adding the attachment is written to the dispatcher log
            // for the account's connection instead of being thrown, so the mail can still be sent
            // without its log.
            try
            {
                FileAttachment attachment = new FileAttachment("Log.txt", new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(wrapper.ToString())));
                mailItem.Attachments.Add(attachment);
            }
            catch (Exception exc)
            {
                WorkflowDispatcherLog.Write(mailItem.Account.Connection, exc, true);
            }
        }

        /// <summary>
        /// Builds the task payload from state context data; a null argument throws
        /// ArgumentNullException before anything is read. IsSetNextUser is always false here,
        /// unlike the replan path, which computes it.
        /// </summary>
        private static ProcessMailData CreateData(StateContextData data, List<ObjectInfo> nextObjects)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            ProcessReferenceObject process = data.Process;
            StateObject state = data.State;
            ProcessMailData mailData = new ProcessMailData(data.Connection)
            {
                ActiveActionGuid = data.ActiveActionGuid,
                ProcessActionGuid = data.ProcessActionGuid,
                ProcessGuid = data.ProcessGuid,
                State = state,
                IsSetNextUser = false,
                NextObjects = nextObjects
            };

            if (process != null)
            {
                mailData.ProcessName = process.Name;
            }

            // The state GUID is copied only when the State object itself is absent, so the payload
            // still names the state by its GUID.
            if (state == null)
            {
                mailData.StateGuid = data.StateGuid;
            }

            return mailData;
        }

        /// <summary>
        /// Replaces the mail task's data with a fresh payload; a null context throws through
        /// CreateData.
        /// </summary>
        public static void SetData(this ProcessMailTask mailTask, StateContextData data, List<ObjectInfo> nextObjects)
        {
            mailTask.Data = CreateData(data, nextObjects);
        }

        /// <summary>
        /// Assignment counterpart of the mail version: subject and body go into the Name and
        /// Description parameter values, the format is forced to HTML, and the log goes into the
        /// ErrorLog text instead of a file attachment.
        /// </summary>
        public static void SetProperties(this ProcessAssignmentReferenceObject assignment,
            string subject, string body, ExceptionWrapper wrapper = null)
        {
            if (assignment == null)
            {
                throw new ArgumentNullException("assignment");
            }

            assignment.Name.Value = subject;
            assignment.DescriptionFormatType = DescriptionFormatType.Html;
            assignment.Description.Value = body;
            AddLogAttachment(assignment, wrapper);
        }

        private static readonly object _logAttachmentSync = new object();

        public static void AddLogAttachment(this ProcessAssignmentReferenceObject assignment, ExceptionWrapper wrapper)
        {
            if (assignment == null)
            {
                throw new ArgumentNullException("assignment");
            }

            if (wrapper == null)
            {
                return;
            }

            // The wrapper text is appended to whatever log is already stored, with no separator;
            // for example, an existing "A" plus a wrapper printing "B" becomes "AB".
            StringParameter errorLog = assignment.ErrorLog;
            errorLog.Value = errorLog.Value + wrapper.ToString();
        }

        public static void SetData(this ProcessAssignmentReferenceObject assignment,
            StateContextData data, List<ObjectInfo> nextObjects)
        {
            assignment.Data = CreateData(data, nextObjects);
        }

        /// <summary>
        /// Wraps the single recipient in a one-element array and uses the multi-recipient overload.
        /// </summary>
        public static void SendMessage(User toUser, string subject, string body, ProcessReferenceObject process = null,
            ExceptionWrapper wrapper = null)
        {
            SendMessage(new[] { toUser }, subject, body, process, wrapper);
        }

        /// <summary>
        /// Needs at least one recipient, otherwise it throws ArgumentException. The first
        /// recipient's connection is used for the whole message, including the DOCs mail account it
        /// is sent from.
        /// </summary>
        public static void SendMessage(IEnumerable<User> toUsers, string subject, string body, ProcessReferenceObject process = null,
            ExceptionWrapper wrapper = null)
        {
            if (toUsers.IsNullOrEmpty())
            {
                throw new ArgumentException("toUsers");
            }

            ServerConnection connection = toUsers.First().Reference.Connection;

            try
            {
                // The using block disposes the message whether or not Send succeeds.
                using (MailMessage mailMessage = new MailMessage(connection.Mail.DOCsAccount))
                {
                    foreach (User toUser in toUsers)
                    {
                        mailMessage.To.AddUser(toUser);
                    }

                    // Properties are applied after all recipients are added, then the message is
                    // sent at once.
                    mailMessage.SetProperties(subject, body, wrapper, process);
                    mailMessage.Send();
                }
            }
            catch (Exception exc)
            {
                WorkflowDispatcherLog.Write(connection, exc, false);
            }
        }

        /// <summary>
        /// Completes a state that raised an exception, as if the user had finished it normally. It
        /// applies only to StateContextData; for any other data it returns without doing anything.
        /// </summary>
        public static void Complete(ExitExceptionContextData contextData, ActiveActionExceptionData data)
        {
            StateContextData stateData = data.Data as StateContextData;
            if (stateData == null)
            {
                return;
            }

            ProcessReferenceObject process = stateData.Process;
            ActiveActionReferenceObject contextActiveAction = contextData.ActiveAction;
            ActiveActionReferenceObject activeAction = stateData.ActiveAction;
            StateObject state = stateData.State;
            ActiveActionData contextActiveActionData = contextActiveAction.GetData();
            // The object list chosen in the exception step is moved onto the faulted active
            // action, and NeedExit is set and saved before Exit runs, so the exit sees both.
            ActiveActionData activeActionData = activeAction.GetData();

            activeActionData.ObjectsList = contextActiveActionData.ObjectsList;
            activeActionData.NeedExit = true;
            ActiveActionManager.SaveData(ref activeAction, activeActionData);

            // Existing tasks of the process action are cancelled unless CanCancelTasks decides to
            // keep them for this work state.
            if (CanCancelTasks(state, contextData.Solutions))
            {
                TaskManager.CancelProcessActionTasksAsync(data.Connection, process, stateData.ProcessActionGuid);
            }

            state.ResolveExceptions(activeAction, contextData.ExecutorGuid);

            // Summator states also resolve the exceptions of the actions that wait on them before
            // the state exits.
            if (state is SummatorObject)
            {
                ICollection<ActiveActionReferenceObject> waitingActions = SummatorHandlerHelper.GetWaitingActions(contextData, activeAction, state);
                StepExceptionsManager.ResolveOnComplete(process, waitingActions);
            }

            // The exit uses the solutions, executor and comments from the exception step's
            // context.
            state.Exit(activeAction, contextData.Solutions, contextData.Executor, contextData.Comments);
        }

        /// <summary>
        /// Keeps tasks (returns false) only for a work state when there is at least one solution
        /// and no solution's branch ends the previous state. For example, solutions [a, b] where
        /// neither branch has EndPreviousState keep the tasks; if b's branch ends the previous
        /// state, they are cancelled. Any other state type, or an empty solution list, always
        /// cancels.
        /// </summary>
        private static bool CanCancelTasks(StateObject state, Guid[] solutions)
        {
            if (state is WorkObject && solutions.Length > 0 && solutions.All(s => HasNotEndPreviousState(state, s)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A solution GUID that matches no branch of the state counts as not ending the previous
        /// state.
        /// </summary>
        private static bool HasNotEndPreviousState(StateObject state, Guid solution)
        {
            BranchObject branch = state.BranchesReference.Find(solution);
            return branch == null || !branch.EndPreviousState;
        }

        /// <summary>
        /// Replan from an exception step; only StateContextData is handled, and the exception's own
        /// active action data supplies the action GUID.
        /// </summary>
        public static void Replan(EventContext context, ExitExceptionContextData contextData, ActiveActionExceptionData data)
        {
            if (data.Data is StateContextData stateContextData)
            {
                ReplanCore(context, stateContextData, data, contextData.ExtendedData, contextData.ExecutorGuid);
            }
        }

        /// <summary>
        /// Replan from a replan exit step, where the context itself is the state data and the
        /// action data is read from its active action.
        /// </summary>
        public static void Replan(EventContext context, ReplanExitStateContextData contextData)
        {
            ActiveActionData activeActionData = contextData.ActiveAction.GetData();
            ReplanCore(context, contextData, activeActionData, contextData.ExtendedData, contextData.ExecutorGuid);
        }

        /// <summary>
        /// Replaces the current task of a state with a new one described by the extended data.
        /// </summary>
        private static void ReplanCore(EventContext context, StateContextData contextData, ActiveActionData data, string extendedStringData, Guid executorGuid = default)
        {
            // This check comes before any change, so empty extended data leaves the process
            // untouched.
            if (string.IsNullOrEmpty(extendedStringData))
            {
                throw new InvalidOperationException("Task data is empty");
            }

            ProcessReferenceObject process = contextData.Process;
            ActiveActionReferenceObject oldState = contextData.ActiveAction;

            // A missing process or active action ends the replan quietly, again before any change.
            if (process == null || oldState == null)
            {
                return;
            }

            Guid activeGuid = contextData.ActiveActionGuid;
            Guid codeActionGuid = contextData.ProcessActionGuid;
            ActiveActionData activeActionData = oldState.GetData();
            var state = contextData.State;

            // The extended string is XML of ExtendedData; its Data holds the task payload that
            // GetTaskData reads according to the send mode.
            string stringData = XmlSerializerManager.Deserialize<ExtendedData>(extendedStringData, contextData.Connection, true).Data;

            ReplanTaskData replanData = GetTaskData(contextData, process, stringData);
            // Old tasks of the current process action are cancelled first. For assignments the new
            // description format and description are passed along; for mail tasks both are null.
            TaskManager.CancelProcessActionTasksAsync(contextData.Connection, process, codeActionGuid, replanData.DetailedFormat, replanData.DetailedDescription);

            state.ResolveExceptions(oldState, executorGuid);
            // The new active action data is copied from the state's view of the current data, and
            // the old active action's event registrations are removed.
            ActiveActionData newData = state.GetStateData(activeActionData).CopyNew(context, state);
            EventsManager.Unregister(oldState);

            // The next objects come from the new task, and comments are cleared so earlier
            // comments do not carry into the replanned step.
            newData.ObjectsList = replanData.NextObjects;
            newData.Comments = null;

            EventsManager.Unregister(contextData.Connection, contextData.ProcessGuid, contextData.ActiveActionGuid);

            ProcessActionsReference actionsReference = ProcessesReferencesStorage.Get<ProcessActionsReference>(contextData);
            // Only engaged objects are recorded on the new state action.
            ObjectInfo[] engagedOjects = newData.ObjectsList.Where(oi => oi.IsEngaged).Select(ObjectInfo.Create).ToArray();

            // A new user state action is created under the original action GUID, timestamped with
            // local DateTime.Now, and linked to the old active action.
            UserStateProcessActionReferenceObject stateAction = (UserStateProcessActionReferenceObject)actionsReference.CreateStateAction(data.ActionGuid,
                engagedOjects, null, state.Name, state, DateTime.Now, process, oldState);

            newData.Action = stateAction;
            // The new task's id and executors are stored as runtime data on the new active action
            // data.
            ActiveActionManager.SetRuntimeData(newData, replanData.TaskId, replanData.Executors);

            PredefinedExecutorReferenceObject[] predefinedExecutors = process.PredefinedExecutors;
            BranchObject[] branches = state.StateBranches;

            // True when some work state of the procedure has CheckExecutorType equal to 2 and no
            // solutions, is tied to one of this state's branches either as a branch target or
            // through a solution value matching a branch GUID, and either does not reuse executors
            // or has no predefined executor on the process.
            bool isSetNextExecutors = state.OwnerProcedure.ProcedureStatesReference
                .FindByClass<WorkObject>(StateTypes.Keys.Work)
                .Where(w => w.CheckExecutorType.Value == 2)
                .Any(w => w.Solutions.Length == 0 &&
                    (branches.Select(b => b.TargetState.Value).Contains(w.Guid) || w.Solutions.Select(s => s.Solution.Value).Any(g => branches.Select(b => b.Guid).Contains(g)))
                    &&
                    (!w.ReUseExecutor || !predefinedExecutors.Any(e => e.State.Value == w.Guid)));

            ProcessMailData processMailData = new ProcessMailData(contextData.Connection)
            {
                ActiveActionGuid = activeGuid,
                ProcessActionGuid = stateAction.Guid,
                IsSetNextUser = isSetNextExecutors,
                ProcessGuid = contextData.ProcessGuid,
                State = state,
                Documents = EventHandlerHelper.GetDocuments(context, state),
                NextObjects = replanData.NextObjects
            };

            // The task is sent before saving. The save below runs whatever the result, so the new
            // data is stored even when sending failed.
            bool isSuccess = SendTask(replanData.TaskObject, processMailData, contextData, process, oldState, stateAction, newData, out DateTime newDate);

            // Saving happens under the per-process, per-active-action lock object, so it does not
            // interleave with other code that locks the same object; a failed save throws.
            lock (ProcessStateLocker.GetLockObject(contextData.ProcessGuid, activeGuid))
            {
                if (!ActiveActionManager.SaveData(ref oldState, newData))
                {
                    throw new InvalidOperationException();
                }
            }

            // After a failed send the method stops here, so executors and duration are left
            // unchanged.
            if (!isSuccess)
            {
                return;
            }

            // A default date, for example a mail task with no SentDate, is replaced with the
            // current local time.
            if (newDate == default)
            {
                newDate = DateTime.Now;
            }

            bool isOneExecutor = true;
            // Work states with anything other than exactly one executor skip the executor update;
            // every other state type always gets it.
            if (state.Class.IsWork && replanData.Executors.Length != 1)
            {
                isOneExecutor = false;
            }

            if (isOneExecutor)
            {
                try
                {
                    // The executor update runs through the request queue for the process actions
                    // reference. Changes are begun, skipped executors are cancelled, the new
                    // executors are applied, and the changes are committed.
                    ExecuteRequestQueue.ExecuteReferenceAction(contextData.Connection, ProcessActionsReference.ReferenceId, () =>
                    {
                        ReferenceObjectExtensions.TryActualBeginChanges(ref stateAction, null);
                        EventsManager.Executors.CancelExecutorsWithSkipOnProcessAction(stateAction, replanData.Executors);
                        EventsManager.Executors.UpdateExecutorsOnProcessAction(stateAction, replanData.Executors);
                        stateAction.EndChanges();
                    });
                }
                catch (Exception exc)
                {
                    // Errors are registered rather than rethrown, and open changes are rolled
                    // back, so the duration below is still registered.
                    ExceptionManager.RegisterException(exc);

                    if (stateAction.Changing)
                    {
                        stateAction.CancelChanges();
                    }
                }
            }

            // The duration runs from the send or edit date to the task's end date.
            EventsManager.Duration.Register(contextData, newDate, replanData.EndDate);
        }

        /// <summary>
        /// Turns the extended data into the new task, its id, next objects, executors, end date
        /// and, for assignments, its description settings.
        /// </summary>
        private static ReplanTaskData GetTaskData(EventContextData contextData, ProcessReferenceObject process, string extendedData)
        {
            switch (process.TaskSendMode)
            {
                case TaskSendMode.MailTasks:
                    {
                        ReferencesStorage storage = process.Reference.Storage;

                        // Mail tasks arrive as serialized ProcessMailTaskData; a null conversion
                        // throws.
                        ProcessMailTask mailTask = XmlSerializerManager.Deserialize<ProcessMailTaskData>(extendedData, contextData.Connection, true).ToObject(contextData.Connection, storage)
                            ?? throw new InvalidOperationException("ProcessMailTaskData");

                        // The next objects are the process-object attachments of the mail, and the
                        // executors are the recipients that resolve to a user.
                        List<ObjectInfo> nextObjects = ObjectInfo.Convert(mailTask.Attachments.OfType<ProcessObjectAttachment>()).ToList();

                        User[] users = mailTask.To.Select(e => e.User).Where(e => e != null).ToArray();
                        return new ReplanTaskData(mailTask, mailTask.GlobalId, nextObjects, users, mailTask.EndDate);
                    }
                case TaskSendMode.Assignments:
                    {
                        // For assignments, the string is parsed as the assignment's GUID; when no
                        // assignment is found, an exception is thrown with the parsed id as its
                        // message.
                        Guid.TryParse(extendedData, out Guid objectId);
                        ProcessAssignmentReferenceObject assignment = AssignmentManager.Get(contextData, objectId) ?? throw new InvalidOperationException(objectId.ToString());

                        List<ObjectInfo> nextObjects = assignment.Data.NextObjects;

                        User[] users = assignment.Executors.AsList.Select(e => e.StorageExecutor).Where(e => e != null).ToArray();

                        // The end date and description are passed only when set: a default end
                        // date becomes null, and a blank or whitespace description becomes null.
                        DateTimeParameter endDate = assignment.EndDate.Value != default(DateTime) ? assignment.EndDate : null;
                        DescriptionFormatType descriptionFormatType = assignment.DescriptionFormatType;
                        StringParameter description = !string.IsNullOrWhiteSpace(assignment.Description) ? assignment.Description : null;

                        return new ReplanTaskData(assignment, assignment.Id, nextObjects, users, endDate, descriptionFormatType, description);
                    }
                default:
                    throw new NotSupportedException(process.TaskSendMode.EnumToString());
            }
        }

        /// <summary>
        /// Attaches the payload to the new task and sends it. On success the out date is the mail's
        /// sent date (default when unset) or the assignment's edit date, and the active action's
        /// progress is updated from the task.
        /// </summary>
        private static bool SendTask(object taskObject, ProcessMailData taskData, StateContextData contextData,
            ProcessReferenceObject process, ActiveActionReferenceObject activeAction, UserStateProcessActionReferenceObject stateAction, ActiveActionData activeActionData, out DateTime date)
        {
            switch (process.TaskSendMode)
            {
                case TaskSendMode.MailTasks:
                    {
                        ProcessMailTask task = (ProcessMailTask)taskObject;

                        task.Data = taskData;

                        // A failed send sets a default date and returns false without updating
                        // progress.
                        if (!task.SendTask(contextData, activeActionData, null))
                        {
                            date = default;
                            return false;
                        }

                        date = task.SentDate.GetValueOrDefault();
                        EventsManager.Mail.UpdateActiveActionProgress(activeAction, task);
                        return true;
                    }
                case TaskSendMode.Assignments:
                    {
                        ProcessAssignmentReferenceObject assignment = (ProcessAssignmentReferenceObject)taskObject;

                        // The assignment setup (system parameters, payload, documents, then the
                        // initial status followed by the executor statuses) is handed to SendTask
                        // as a delegate rather than run here.
                        Action beforeChanges = () =>
                        {
                            assignment.SetSystemParameters(process, activeAction, stateAction);
                            assignment.Data = taskData;

                            assignment.SetDocuments();

                            assignment.SetInitialStatus();
                            assignment.SetInitialExecutorsStatuses();
                        };

                        if (!assignment.SendTask(contextData, activeActionData, null, beforeChanges, true))
                        {
                            date = default;
                            return false;
                        }

                        date = assignment.SystemFields.EditDate;
                        EventsManager.Mail.UpdateActiveActionProgress(activeAction, assignment);
                        return true;
                    }
                default:
                    throw new NotSupportedException(process.TaskSendMode.EnumToString());
            }
        }

        /// <summary>
        /// Retries the step that raised the exception: clears other active exceptions, then
        /// re-enters the state or reruns the transition. It applies only to
        /// ProcessActionContextData.
        /// </summary>
        public static void Retry(ExitExceptionContextData contextData, ActiveActionExceptionData data)
        {
            ProcessActionContextData stateData = data.Data as ProcessActionContextData;

            if (stateData == null)
            {
                return;
            }

            ProcessReferenceObject process = contextData.Process;
            ActiveActionReferenceObject exceptionActiveAction = stateData.ActiveAction;
            ActiveActionData activeActionData = exceptionActiveAction.GetData();

            // The exception is treated as active only when the active action still points at the
            // step recorded in the context. Only then is it resolved and the step retried.
            bool isActiveException = exceptionActiveAction.StepGuid.Value == stateData.GetStepGuid();

            if (isActiveException)
            {
                StepExceptionsManager.ResolveOnIgnore(stateData);
            }

            // Every active exception the process returns for this active action GUID is
            // unregistered and deleted, and the active actions link is cleared only when there was
            // at least one.
            HashSet<ActiveActionReferenceObject> otherActiveExceptions = process.GetActiveExceptions(stateData.ActiveActionGuid);
            foreach (var exception in otherActiveExceptions)
            {
                EventsManager.Unregister(exception);
                ActiveActionManager.TryDelete(exception, contextData.ProcessGuid);
            }

            if (otherActiveExceptions.Count > 0)
            {
                process.ActiveActionsLink.Clear();
            }

            process.UpdateStatusForActiveExceptions();

            // For an exception that is no longer active, the method stops after the cleanup and
            // status update.
            if (!isActiveException)
            {
                return;
            }

            EventsManager.Unregister(exceptionActiveAction);

            // The user's action GUID, comments and objects are merged into the active action data
            // and saved under the per-process lock before the step runs again.
            activeActionData.ActionGuid = data.ActionGuid;
            activeActionData.AddComments(data.Comments);
            activeActionData.AddObjects(data.ObjectsList);

            lock (ProcessStateLocker.GetLockObject(contextData.ProcessGuid, stateData.ActiveActionGuid))
            {
                ActiveActionManager.TrySaveData(stateData.ActiveAction, activeActionData);
            }

            EventsManager.Unregister(data.Connection, contextData.ProcessGuid, contextData.ActiveActionGuid);

            // State steps are entered again and transition steps are run again; a state or
            // transition that cannot be found does nothing, and any other step type throws.
            switch (exceptionActiveAction.ActiveStepType)
            {
                case ActiveActionReferenceObject.StepTypes.State:
                    StateObject state1 = exceptionActiveAction.TryGetState();
                    state1?.Enter(stateData);
                    break;
                case ActiveActionReferenceObject.StepTypes.Transition:
                    BranchObject transition = exceptionActiveAction.TryGetTransition();
                    transition?.Do(stateData.ActiveAction);
                    break;
                default:
                    throw new NotSupportedException(exceptionActiveAction.ActiveStepType.EnumToString());
            }
        }

        /// <summary>
        /// Resolves only the exceptions of type TException on the current state for this active
        /// action.
        /// </summary>
        public static void Ignore<TException>(ExitUserStateContextData contextData)
            where TException : Exception
        {
            contextData.State.ResolveExceptions(contextData.ActiveAction, contextData.ExecutorGuid, typeof(TException));
        }

        public static void Ignore(ExitExceptionContextData contextData, ActiveActionExceptionData data)
        {
            // Warnings are resolved by their exception type alone. A type name that cannot be
            // resolved throws with that name as the message.
            if (data.ExceptionType == NativeException.Type.Warning)
            {
                Type exceptionType = data.Exception.GetExceptionType() ?? throw new InvalidOperationException(data.Exception.ExceptionType);
                contextData.State.ResolveExceptions(contextData.ActiveAction, contextData.ExecutorGuid, exceptionType);
                return;
            }

            // For other exception types, only ProcessActionContextData is handled; the step is
            // resolved and other active exceptions are cleared as in Retry.
            ProcessActionContextData stateData = data.Data as ProcessActionContextData;

            if (stateData == null)
            {
                return;
            }

            StepExceptionsManager.ResolveOnIgnore(stateData);

            ProcessReferenceObject process = data.Data.Process;
            HashSet<ActiveActionReferenceObject> otherActiveExceptions = contextData.Process.GetActiveExceptions(stateData.ActiveActionGuid);

            foreach (var other in otherActiveExceptions)
            {
                EventsManager.Unregister(other);
                ActiveActionManager.TryDelete(other, contextData.ProcessGuid);
            }

            if (otherActiveExceptions.Count > 0)
            {
                contextData.Process.ActiveActionsLink.Clear();
            }

            process.UpdateStatusForActiveExceptions();

            ActiveActionReferenceObject activeAction = stateData.ActiveAction;
            ActiveActionData activeActionData = activeAction.GetData();

            EventsManager.Unregister(activeAction);

            activeActionData.ActionGuid = data.ActionGuid;
            activeActionData.AddComments(data.Comments);
            activeActionData.AddObjects(data.ObjectsList);

            // Only state steps get NeedExit, which is saved before the exit below runs.
            if (activeAction.ActiveStepType == ActiveActionReferenceObject.StepTypes.State)
            {
                activeActionData.NeedExit = true;
            }

            ActiveActionManager.SaveData(ref activeAction, activeActionData);

            EventsManager.Unregister(data.Connection, contextData.ProcessGuid, contextData.ActiveActionGuid);

            // Instead of repeating the step, a state exits with the chosen solutions, and a
            // transition enters its target state with the transition's GUID. A missing target is
            // skipped, and any other step type throws.
            switch (activeAction.ActiveStepType)
            {
                case ActiveActionReferenceObject.StepTypes.State:
                    StateObject state = activeAction.TryGetState();
                    state?.Exit(activeAction, contextData.Solutions);
                    break;
                case ActiveActionReferenceObject.StepTypes.Transition:
                    BranchObject transition = activeAction.TryGetTransition();
                    StateObject targetState = transition?.GetTargetState();

                    if (targetState == null)
                    {
                        break;
                    }

                    targetState.Enter(activeAction, transition.Guid);
                    break;
                default:
                    throw new NotSupportedException(activeAction.ActiveStepType.EnumToString());
            }
        }

        /// <summary>
        /// The first comment, if any, supplies the termination text and user; when
        /// comment?.UserGuid yields null, for example with no comments, the executor GUID is used.
        /// The active action is deleted and the link cleared before the process terminates.
        /// </summary>
        public static void Terminate(ExitExceptionContextData contextData)
        {
            CommentInfo comment = contextData.Comments.FirstOrDefault();
            ActiveActionManager.TryDelete(contextData.ActiveAction, contextData.ProcessGuid);
            contextData.Process.ActiveActionsLink.Clear();
            contextData.Process.TerminateCore(comment?.Text, comment?.UserGuid ?? contextData.ExecutorGuid, true);
        }
    }
}
