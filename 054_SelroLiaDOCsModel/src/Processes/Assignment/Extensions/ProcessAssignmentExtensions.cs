/*
 * Builds and fills process assignments (tasks) from active-action data, keeps their attached
 * materials in step with a list of object infos, assigns executors with their starting statuses,
 * and serializes an assignment reference for later use. A replan task flows from
 * GenerateReplanTask through CreateReplanTask into SendTask, whose callback runs SetParameters,
 * which in turn calls SetSubjectAndBody, SetObjects, SetExecutors and SetDocuments. SendTask then
 * raises the before-creating-task event, can resync attachments, sets the initial status, applies
 * extended data and optionally saves. Many methods branch on Connection.IsSystem. A system
 * connection uses storage-linked materials and applies executor changes at once, while a client
 * connection ends changes per executor and sets no executor statuses. GetExtendedDataString
 * commits pending edits before serializing the assignment's Guid.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.Assignments;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Mail;
using SelroLia.DOCs.Model.Processes.Mail.Data;
using SelroLia.DOCs.Model.Processes.Mail.Extensions;
using SelroLia.DOCs.Model.Processes.Events.Handlers;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.Desktop;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Classes.Components;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.References.ProcessActions;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Resources.Strings;
#endregion

namespace SelroLia.DOCs.Model.Processes.Assignment.Extensions
{
    public static class ProcessAssignmentExtensions
    {
        /// <summary>
        /// Makes the assignment's storage-linked materials match objectInfos: it removes materials
        /// whose Guid no info carries, links reference objects not yet present, and stores the
        /// non-null infos as NextObjects. A null list counts as empty, so every material is then
        /// removed.
        /// </summary>
        public static void SyncAttachments(this ProcessAssignmentReferenceObject assignment,
            IEnumerable<ObjectInfo> objectInfos, bool applyExtendedData = false)
        {
            if (assignment == null)
                throw new ArgumentNullException(nameof(assignment));

            // Records whether the caller already opened an edit, so the method only ends an edit
            // it began itself. When called from SendTask the assignment is already Changing, so
            // saving stays with that caller.
            bool changing = assignment.Changing;

            if (!changing)
                assignment.BeginChanges(false);

            objectInfos = objectInfos ?? Array.Empty<ObjectInfo>();

            var storageLinkedMaterials = assignment.StorageLinkedMaterials;
            var storage = assignment.Reference.Storage;

            // Refreshes the infos against the connection and storage before their ReferenceObject
            // values are compared and linked below.
            ObjectInfo.RefreshData(objectInfos, assignment.Reference.Connection, false, storage);

            foreach (var material in storageLinkedMaterials)
            {
                Guid referenceObjectGuid = material.Guid;

                // Removal matches by Guid against ObjectGuid and skips null infos. For example,
                // materials {A, B} with infos {B} remove A only.
                var exists = objectInfos.FirstOrDefault(oi => oi != null && oi.ObjectGuid == referenceObjectGuid);
                if (exists == null)
                    assignment.RemoveStorageLinkedMaterial(material);
            }

            foreach (var objectInfo in objectInfos)
            {
                // Adding compares reference objects with == against the captured material list.
                // Infos with no resolved ReferenceObject are not linked but still end up in
                // NextObjects.
                if (objectInfo?.ReferenceObject != null && !storageLinkedMaterials.Any(ro => ro == objectInfo.ReferenceObject))
                    assignment.AddStorageLinkedMaterial(objectInfo.ReferenceObject);
            }

            // Drops only null entries, so [A, null, B] becomes [A, B] regardless of whether A or B
            // resolved to a reference object.
            assignment.Data.NextObjects = objectInfos.Where(oi => oi != null).ToList();

            if (applyExtendedData)
                assignment.ApplyExtendedData();

            if (!changing)
                assignment.EndChanges();
        }

        /// <summary>
        /// Extracts the event context, state and active action from the exception assignment's Data
        /// through TaskManager and returns null when that fails. The new task is created in the
        /// same reference and keeps the old assignment's end date.
        /// </summary>
        public static ProcessAssignmentReferenceObject GenerateReplanTask(ExceptionProcessAssignmentReferenceObject assignment)
        {
            if (assignment == null)
                throw new ArgumentNullException(nameof(assignment));

            if (!TaskManager.TryProcessReplanTaskData(assignment.Data, out EventContext context, out var contextData, out var state, out var activeAction))
                return null;

            DateTime? endDate = assignment.EndDate.Value;

            return CreateReplanTask(context, activeAction, contextData, state, assignment.Reference, endDate);
        }

        /// <summary>
        /// Builds the context directly from the state and active action and uses a fresh
        /// AssignmentReference on the action's connection. No end date is passed, so SetParameters
        /// leaves EndDate untouched.
        /// </summary>
        public static ProcessAssignmentReferenceObject GenerateReplanTask(ActiveActionReferenceObject activeAction, StateObject state)
        {
            if (activeAction == null)
                throw new ArgumentNullException(nameof(activeAction));
            if (state == null)
                throw new ArgumentNullException(nameof(state));

            var contextData = new StateContextData(state, activeAction);
            var context = new EventContext(state, contextData);

            var reference = new AssignmentReference(activeAction.Reference.Connection);

            return CreateReplanTask(context, activeAction, contextData, state, reference);
        }

        /// <summary>
        /// Looks up the previous task by the action's RuntimeTask id, picks the assignment class
        /// from the state type, creates the object, and fills it through SendTask with save set to
        /// false. The returned assignment is therefore still open for changes and unsaved. Null is
        /// returned for unsupported states or when the created object is not a process assignment.
        /// </summary>
        private static ProcessAssignmentReferenceObject CreateReplanTask(EventContext context, ActiveActionReferenceObject activeAction,
            StateContextData contextData, StateObject state, AssignmentReference reference, DateTime? endDate = default)
        {
            var activeActionData = activeAction.GetData();

            // Null when no object has that id or it is not a process assignment; SetParameters
            // then takes next objects from the active action instead.
            var previousAssignment = reference.Find(activeActionData.RuntimeTask) as ProcessAssignmentReferenceObject;
            var executors = TaskManager.GetExecutors(context, activeAction, state, activeActionData);

            AssignmentType classType;

            // Only these four state types produce a task; any other state returns null before
            // anything is created or the helper flag is touched.
            if (state is WorkObject)
                classType = reference.Classes.WorkProcessAssignment;
            else if (state is AgreementObject)
                classType = reference.Classes.AgreementProcessAssignment;
            else if (state is ClientSideMacrosObject)
                classType = reference.Classes.MacroProcessAssignment;
            else if (state is ProcessInitiationObject)
                classType = reference.Classes.RunSubprocessProcessAssignment;
            else
                return null;

            var helper = (AssignmentReferenceHelper)reference.ProcessHelper;

            try
            {
                // The flag is lowered only for the creation below; the finally block sets it back
                // to true on every path, including the early null return and exceptions.
                helper.DisableUserCreateObject = false;

                var assignmentReferenceObject = reference.CreateReferenceObject(classType);
                var newAssignment = assignmentReferenceObject as ProcessAssignmentReferenceObject;
                if (newAssignment == null)
                    return null;

                newAssignment.StatusType = AssignmentStatus.New;

                var currentUser = reference.Connection.ClientView.GetUser();

                // The callback runs inside SendTask after BeginChanges, so every property set here
                // lands in one edit that SendTask then passes to the event handlers.
                SendTask(newAssignment, contextData, activeActionData, () =>
                {
                    newAssignment.StorageProcess = activeActionData.ActiveAction.StorageProcess;
                    newAssignment.StorageActiveAction = activeActionData.ActiveAction;

                    // Comments are kept, and the previous assignment is passed so its NextObjects
                    // take precedence over the active action's object list.
                    newAssignment.SetParameters(context, contextData, activeActionData, currentUser, executors, endDate,
                        clearComments: false, previousAssignment: previousAssignment);
                    // Files attached to the earlier task are carried over to the replan task.
                    if (previousAssignment != null)
                        foreach (FileReferenceObject file in previousAssignment.Files)
                            newAssignment.AddFile(file);
                }, false);

                return newAssignment;
            }
            finally
            {
                helper.DisableUserCreateObject = true;
            }
        }

        /// <summary>
        /// Asks the context for a subject and body from the state's name and four mail Guids taken
        /// from indexes 0 to 3. The subject becomes the assignment name, and the body is built
        /// together with the context data and the active-action data.
        /// </summary>
        internal static void SetSubjectAndBody(this ProcessAssignmentReferenceObject assignment,
            EventContext context, StateContextData data, StateObject state,
            ActiveActionData activeActionData, bool clearComments)
        {
            var mailGuids = state.GetSubjectAndBodyStateGuids();
            var (subject, body) = context.GetSubjectAndBody(state, StateObject.Fields.Name, mailGuids[0], mailGuids[1], mailGuids[2], mailGuids[3]);

            assignment.Name.Value = subject;
            assignment.BuildBodyWithData(data, body, activeActionData, clearComments);
        }

        /// <summary>
        /// Order matters here: next objects are resolved first, then subject and body, the optional
        /// end date, and a new Data object. SetDocuments reads assignment.Data.Documents, so it
        /// must run after Data is replaced.
        /// </summary>
        internal static void SetParameters(this ProcessAssignmentReferenceObject assignment, EventContext context, StateContextData data, ActiveActionData activeActionData,
            User sender, IEnumerable<User> executors, DateTime? endDate = default, bool isSetNextUser = false, bool clearComments = true,
            ProcessAssignmentReferenceObject previousAssignment = null)
        {
            var state = data.State;
            var storage = assignment.Reference.Storage;

            // The previous task's NextObjects win over the action's ObjectsList. ToList yields one
            // list that both Data.NextObjects and SetObjects share.
            var nextObjects = ObjectInfo.GetActualCopy(previousAssignment?.Data?.NextObjects ?? activeActionData.ObjectsList, data.Connection, storage).ToList();

            assignment.SetSubjectAndBody(context, data, state, activeActionData, clearComments);

            if (endDate.HasValue)
                assignment.EndDate.Value = endDate.Value;

            assignment.Data = new ProcessMailData(data.Connection)
            {
                ActiveActionGuid = data.ActiveActionGuid,
                ProcessActionGuid = data.ProcessActionGuid,
                IsSetNextUser = isSetNextUser,

                Process = data.Process,
                State = state,
                Documents = EventHandlerHelper.GetDocuments(context, data.State),

                NextObjects = nextObjects
            };

            assignment.SetObjects(nextObjects);
            assignment.OnBehalf = sender;
            assignment.SetExecutors(executors);
            assignment.SetDocuments();
        }

        /// <summary>
        /// Does nothing when there is no data, RuntimeTask is zero or negative, or no object has
        /// that id. Otherwise the found object becomes the single linked object of the
        /// DependentAssignments relation.
        /// </summary>
        internal static void SetDependentTask(this ProcessAssignmentReferenceObject assignment, ActiveActionData activeActionData)
        {
            if (activeActionData == null || activeActionData.RuntimeTask <= 0)
                return;

            var assignmentObject = assignment.Reference.Find(activeActionData.RuntimeTask);
            if (assignmentObject == null)
                return;

            assignment.Links.SwappedToOne.Find(AssignmentReferenceObject.RelationKeys.DependentAssignments).SetLinkedObject(assignmentObject);
        }

        /// <summary>
        /// On a system connection infos become storage-linked materials, otherwise plain linked
        /// materials. Null infos and infos without a resolved ReferenceObject are skipped in both
        /// branches.
        /// </summary>
        internal static void SetObjects(this ProcessAssignmentReferenceObject assignment, IEnumerable<ObjectInfo> objects)
        {
            if (assignment.Reference.Connection.IsSystem)
            {
                foreach (var info in objects)
                {
                    if (info?.ReferenceObject != null)
                        assignment.AddStorageLinkedMaterial(info.ReferenceObject);
                }
            }
            else
            {
                foreach (var info in objects)
                {
                    if (info?.ReferenceObject != null)
                        assignment.AddLinkedMaterial(info.ReferenceObject);
                }
            }
        }

        /// <summary>
        /// Creates one executor list object per non-null user. On a client each one is ended and no
        /// statuses are set here. On a system connection each is applied, collected and then given
        /// its initial status.
        /// </summary>
        internal static void SetExecutors(this ProcessAssignmentReferenceObject assignment, IEnumerable<User> executors)
        {
            var isClient = !assignment.Reference.Connection.IsSystem;
            // The capacity comes from Count, which includes null users, so it can exceed the
            // number of objects added.
            var assignmentExecutors = isClient ? null : new List<AssignmentExecutorReferenceObject>(executors.Count());

            foreach (var executor in executors)
            {
                if (executor == null)
                    continue;

                var executorObject = assignment.CreateExecutorListObject();

                try
                {
                    executorObject.StorageExecutor = executor;

                    if (isClient)
                        executorObject.EndChanges();
                    else
                    {
                        executorObject.ApplyChanges();
                        assignmentExecutors.Add(executorObject);
                    }
                }
                catch
                {
                    // Only the failing executor's pending edit is cancelled before rethrowing;
                    // executors already ended or applied stay on the assignment.
                    if (executorObject != null && executorObject.Changing)
                        executorObject.CancelChanges();

                    throw;
                }
            }

            if (isClient)
                return;

            SetInitialExecutorsStatuses(assignment, assignmentExecutors);
        }

        /// <summary>
        /// Applies initial statuses to every executor currently on the assignment rather than to a
        /// newly created subset.
        /// </summary>
        internal static void SetInitialExecutorsStatuses(this ProcessAssignmentReferenceObject assignment)
        {
            SetInitialExecutorsStatuses(assignment, assignment.Executors);
        }

        /// <summary>
        /// With AcceptType Auto every executor starts InProgress, otherwise New. An edit is opened
        /// when needed, and the status is set inside TryEndChanges so it is written as that edit
        /// ends.
        /// </summary>
        private static void SetInitialExecutorsStatuses(ProcessAssignmentReferenceObject assignment, ICollection<AssignmentExecutorReferenceObject> assignmentExecutors)
        {
            var isParallelTask = assignment.AcceptType == AssignmentAcceptType.Auto;
            var status = isParallelTask ? AssignmentStatus.InProgress : AssignmentStatus.New;

            foreach (var assignmentExecutor in assignmentExecutors)
            {
                if (!assignmentExecutor.Changing)
                    assignmentExecutor.BeginChanges(false);

                assignmentExecutor.TryEndChanges(e =>
                {
                    assignmentExecutor.StatusType = status;
                });
            }
        }

        /// <summary>
        /// Returns early when Data holds no documents. Otherwise it refreshes the document infos
        /// and links every resolved reference object under the Documents relation, dropping
        /// unresolved ones.
        /// </summary>
        internal static void SetDocuments(this ProcessAssignmentReferenceObject assignment)
        {
            var documents = assignment.Data.Documents;
            if (documents.Length == 0)
                return;

            var storage = assignment.Reference.Storage;

            ObjectInfo.RefreshData(documents, assignment.Reference.Connection, false, storage);

            var documentReferenceObjects = documents.Select(ro => ro.ReferenceObject).Where(ro => ro != null).ToArray();

            assignment.AddStorageLinkedObjects(ProcessAssignmentReferenceObject.RelationKeys.Documents, documentReferenceObjects, true);
        }

        /// <summary>
        /// On a system connection, when the process action is still being edited, it waits on the
        /// request queue for that action's reference before the three storage links are set.
        /// </summary>
        internal static void SetSystemParameters(this ProcessAssignmentReferenceObject assignment,
            ProcessReferenceObject process, ActiveActionReferenceObject activeAction, ProcessActionReferenceObject processAction)
        {
            if (assignment.Reference.Connection.IsSystem && processAction.Changing)
                ExecuteRequestQueue.WaitToNow(processAction.Reference);

            assignment.StorageProcess = process;
            assignment.StorageActiveAction = activeAction;
            assignment.StorageProcessAction = processAction;
        }

        /// <summary>
        /// Convenience overload that takes the process, active action and process action from the
        /// context data.
        /// </summary>
        internal static void SetSystemParameters(this ProcessAssignmentReferenceObject assignment,
            ProcessActionContextData data)
        {
            SetSystemParameters(assignment, data.Process, data.ActiveAction, data.ProcessAction);
        }

        /// <summary>
        /// Wraps the end-date change in Modify so the edit is opened and closed for the caller.
        /// </summary>
        internal static void SetEndDate(this ProcessAssignmentReferenceObject assignment, DateTime endDate)
        {
            assignment.Modify(a =>
            {
                a.EndDate.Value = endDate;
            }, true, false, false);
        }

        /// <summary>
        /// Overload with no before-send callback; all other behaviour is the same as the full
        /// SendTask.
        /// </summary>
        internal static bool SendTask(this ProcessAssignmentReferenceObject assignment,
            StateContextData data, ActiveActionData activeActionData, Action setParametersAction, bool save = true)
        {
            return assignment.SendTask(data, activeActionData, null, setParametersAction, save);
        }

        /// <summary>
        /// Returns true only if the event was not cancelled and the assignment ends with at least
        /// one executor, each having a StorageExecutor. A cancelled event cancels the pending edit
        /// and returns false. The assignment stays open when save is false.
        /// </summary>
        internal static bool SendTask(this ProcessAssignmentReferenceObject assignment,
            StateContextData data, ActiveActionData activeActionData, Action<ActiveActionData, int> beforeSendAction, Action setParametersAction, bool save = true, bool throwExceptionIfSendError = false)
        {
            try
            {
                if (!assignment.Changing)
                    assignment.BeginChanges(false);

                // Parameters are set inside the open edit, so handlers of the event below see the
                // filled assignment.
                setParametersAction();

                using (var beforeEvent = new BeforeCreatingTaskContextData(data, assignment))
                {
                    if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.BeforeCreatingTaskEvent, beforeEvent, data.ReferenceObject, false, true))
                    {
                        if (assignment.Changing)
                            assignment.CancelChanges();

                        return false;
                    }

                    // Variable edits made by handlers are ended first so SelectLocalChanges can
                    // read them and merge them into the action's variables.
                    beforeEvent.EndChangeVariables();

                    var localChanges = beforeEvent.SelectLocalChanges();
                    if (localChanges != null)
                        VariableHelper.MergeChangeable(activeActionData.Variables, localChanges);

                    if (beforeEvent.HasChangedObjects)
                    {
                        // Handlers changed the attached objects, so fresh action data is read and
                        // attachments are resynced. SyncAttachments finds the assignment already
                        // Changing and does not end the edit.
                        activeActionData = beforeEvent.ActiveAction.GetData();
                        assignment.SyncAttachments(activeActionData.ObjectsList);
                        beforeEvent.HasChangedObjects = false;
                    }

                    // Only a newly added assignment gets an initial status; an existing one keeps
                    // its current status.
                    if (assignment.IsAdded)
                        assignment.SetInitialStatus();

                    assignment.ApplyExtendedData();

                    if (save)
                        assignment.EndChanges();

                    // Runs after the optional save and receives the possibly refreshed action data
                    // together with the assignment's Id.
                    beforeSendAction?.Invoke(activeActionData, assignment.Id);

                    var assignmentExecutors = assignment.Executors.AsList.ToArray();

                    // For example, a saved assignment with zero executors, or with one executor
                    // lacking a StorageExecutor, still returns false.
                    return assignmentExecutors.Length > 0 && !assignmentExecutors.Any(e => e.StorageExecutor == null);
                }
            }
            catch (Exception exception)
            {
                // Any pending edit is cancelled. The exception is rethrown on a client connection,
                // when throwExceptionIfSendError is set, or when EventsManager.Exceptions.Throw
                // returns false; otherwise false is returned.
                if (assignment.Changing)
                    assignment.CancelChanges();

                if (!assignment.Reference.Connection.IsSystem || throwExceptionIfSendError
                    || !EventsManager.Exceptions.Throw(data, exception, false, default(Guid), null))
                    throw;

                return false;
            }
        }

        /// <summary>
        /// A client connection always starts at New. A system connection uses InProgress for
        /// AcceptType Auto and New otherwise, matching the executor statuses.
        /// </summary>
        internal static void SetInitialStatus(this ProcessAssignmentReferenceObject assignment)
        {
            var initialStatus = assignment.Reference.Connection.IsSystem
                ? assignment.AcceptType == AssignmentAcceptType.Auto ? AssignmentStatus.InProgress : AssignmentStatus.New
                : AssignmentStatus.New;

            assignment.StatusType = initialStatus;
        }

        /// <summary>
        /// Returns null for a null assignment. Otherwise it commits pending edits, checks the
        /// assignment in on the desktop when the reference supports it and check-in is allowed,
        /// then serializes an ExtendedData holding the Guid's type name and its string form.
        /// </summary>
        public static string GetExtendedDataString(this ProcessAssignmentReferenceObject replanAssignment)
        {
            if (replanAssignment == null)
                return null;

            if (replanAssignment.Changing)
                replanAssignment.EndChanges();

            if (replanAssignment.Reference.ParameterGroup.SupportsDesktop && replanAssignment.CanCheckIn)
                Desktop.Desktop.CheckIn(replanAssignment, Texts.BusinessProcessesText, false);

            Guid replanAssignmentGuid = replanAssignment.Guid;
            ServerConnection connection = replanAssignment.Reference.Connection;

            string extendedDataString = XmlSerializerManager.Serialize(
                new ExtendedData
                {
                    DataType = StringsHelper.GetTypeName(replanAssignmentGuid.GetType()),
                    Data = replanAssignmentGuid.ToString()
                },
                connection,
                true,
                true
            );

            return extendedDataString;
        }
    }
}
