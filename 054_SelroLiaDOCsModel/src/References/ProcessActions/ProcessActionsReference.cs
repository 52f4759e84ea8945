/*
 * Creates, links, finds and finishes process action records for a running process. New actions go
 * through CreateAction, which picks a parent action and creates the object. It then fills the
 * start time, the storage process and an optional parent link inside a unit of work handed to
 * ExecuteRequestQueue.ExecuteReferenceAction under ReferenceId; the Finish methods queue their
 * work the same way. A run action serves as the default parent for state actions; it is looked up
 * first among loaded objects and then by a filtered server query. The class of each stored action
 * selects which reference object subclass is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
namespace SelroLia.DOCs.Model.References.ProcessActions
{
    public class ProcessActionsReference : SpecialReference<ProcessActionReferenceObject>
    {
        public static readonly Guid ReferenceId = new Guid("60e48c95-9d85-4a04-8bed-795bc65b61a4");

        /// <summary>
        /// Builds this reference and its class tree from a master parameter group. The private
        /// constructor below is reached through this factory.
        /// </summary>
        public class Factory : SpecialReferenceFactory<ProcessActionsReference, ProcessActionTypes>
        {
            /// <summary>
            /// StateGuid and EndTime are requested on every load, whatever oneToOneLink says.
            /// </summary>
            public override void LoadRequiredParameters(LoadSettings settings, bool oneToOneLink)
            {
                settings.AddParameters(
                    StateProcessActionReferenceObject.FieldKeys.StateGuid,
                    ProcessActionReferenceObject.FieldKeys.EndTime
                );
            }
            internal Factory() { }
            public override ProcessActionsReference CreateReference(ParameterGroup masterGroup)
            {
                return new ProcessActionsReference(masterGroup);
            }
            public override ProcessActionTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new ProcessActionTypes(masterGroup);
            }
        }

        public ProcessActionsReference(ServerConnection connection)
            : base(connection, ReferenceId) { }

        private ProcessActionsReference(ParameterGroup masterGroup)
            : base(masterGroup) { }

        public new ProcessActionTypes Classes
        {
            get { return (ProcessActionTypes)base.Classes; }
        }

        /// <summary>
        /// Cached state types. Each ?? getter queries Classes until it gets a non-null class, and
        /// after that the stored one is reused.
        /// </summary>
        private ProcessActionType _stateType;
        private ProcessActionType StateType
        {
            get { return _stateType ?? (_stateType = Classes.StateProcessActionType); }
        }

        private ProcessActionType _durationStateType;
        private ProcessActionType DurationStateType
        {
            get { return _durationStateType ?? (_durationStateType = Classes.DurationStateProcessActionType); }
        }

        private ProcessActionType _userStateType;
        private ProcessActionType UserStateType
        {
            get { return _userStateType ?? (_userStateType = Classes.UserStateProcessActionType); }
        }

        /// <summary>
        /// Convenience overload with no parent (Guid.Empty), no transition, and the current local
        /// time as the start.
        /// </summary>
        internal RunProcessActionReferenceObject CreateRunAction(ProcessReferenceObject process, ActiveActionReferenceObject activeAction)
        {
            return CreateRunAction(Guid.Empty, null, DateTime.Now, process, activeAction);
        }

        internal RunProcessActionReferenceObject CreateRunAction(Guid parentActionGuid, BranchObject transition, ProcessReferenceObject process, ActiveActionReferenceObject activeAction)
        {
            return CreateRunAction(parentActionGuid, transition, DateTime.Now, process, activeAction);
        }

        /// <summary>
        /// allowNullParent is true for run actions. An empty or unknown parent guid then leaves the
        /// action without a parent instead of falling back to another run action.
        /// </summary>
        internal RunProcessActionReferenceObject CreateRunAction(Guid parentActionGuid, BranchObject transition, DateTime startTime, ProcessReferenceObject process, ActiveActionReferenceObject activeAction)
        {
            return CreateAction<RunProcessActionReferenceObject>(parentActionGuid, true, Classes.RunProcessActionType, transition, startTime, process, activeAction);
        }

        /// <summary>
        /// Returns the run action of a process, or null when there is none. Loaded objects are
        /// searched first, by the id linked through ProcessLink, and the server is queried only on
        /// a miss.
        /// </summary>
        internal RunProcessActionReferenceObject GetRunAction(ProcessReferenceObject process)
        {
            int processId = process.Id;
            RunProcessActionReferenceObject processAction = GetLoadedObjects().OfType<RunProcessActionReferenceObject>().FirstOrDefault(
                pa => pa.ProcessLink.GetLinkedObjectId() == processId);
            if (processAction != null)
                return processAction;
            // The relation group is passed with the object id term so that the id is compared
            // against the linked process, not against the action itself.
            ParameterGroup group = ParameterGroup.FindRelation(ProcessActionReferenceObject.RelationKeys.Process);
            using (Filter filter = new Filter(ParameterGroup))
            {
                // Limited to the run class and to one result. An object of another type would make
                // the as-cast yield null.
                filter.Terms.AddTerm(ParameterGroup[SystemParameterType.Class], ComparisonOperator.Equal, Classes.RunProcessActionType);
                filter.Terms.AddTerm(process.Reference.ParameterGroup[SystemParameterType.ObjectId], ComparisonOperator.Equal, processId, group);
                return Find(filter, 1, null).FirstOrDefault() as RunProcessActionReferenceObject;
            }
        }

        internal StateProcessActionReferenceObject CreateStateAction(Guid parentActionGuid, IEnumerable<ObjectInfo> mainObjects, BranchObject transition, string stateName, StateObject state, DateTime startTime, ProcessReferenceObject process, ActiveActionReferenceObject activeAction)
        {
            // Both process and mainObjects are required. state may be null; the plain state type
            // is then used and StateGuid is left unset.
            if (process == null)
                throw new ArgumentNullException("process");
            if (mainObjects == null)
                throw new ArgumentNullException("mainObjects");
            ProcessActionType processActionType = GetStateType(state);
            return CreateAction<StateProcessActionReferenceObject>(parentActionGuid, false, processActionType, transition, startTime, process, activeAction, action =>
            {
                // The action's own storage is preferred. Without one, the per-process storage is
                // fetched by process guid.
                ReferencesStorage storage = action.Reference.Storage ??
                    ProcessesReferencesStorage.GetStorage(Connection, process.Guid);
                ReferenceObject[] objects;
                // Resolving main objects is serialized per storage through the lock object that
                // ProcessStateLocker hands out for it.
                lock (ProcessStateLocker.GetLockObject(storage))
                {
                    objects = GetReferenceObjects(process, mainObjects, storage);
                }
                action.AddStorageMainResources(objects);
                // The name is cut to the parameter's declared length. Setting it also triggers the
                // Name rebuild in StateProcessActionReferenceObject.OnParameterChanged.
                action.StateName.Value = StringsHelper.TrimMax(
                    stateName, action.StateName.ParameterInfo.Length, string.Empty);
                if (state != null)
                    action.StateGuid.Value = state.Guid;
            });
        }

        private ReferenceObject[] GetReferenceObjects(ProcessReferenceObject process,
            IEnumerable<ObjectInfo> mainObjects, ReferencesStorage storage)
        {
            // A storage captured earlier may already be disposed when this runs; a fresh one is
            // then fetched for the same process.
            if (storage.IsDisposed)
                storage = ProcessesReferencesStorage.GetStorage(Connection, process.Guid);
            return ObjectInfo.GetReferenceObjects(mainObjects, Connection, storage);
        }

        /// <summary>
        /// User decision wins over duration. A state with both IsUserDecides and SupportDuration
        /// set gets the user state type, and one with neither gets the plain state type.
        /// </summary>
        private ProcessActionType GetStateType(StateObject state)
        {
            if (state == null)
                return StateType;
            if (state.IsUserDecides)
                return UserStateType;
            if (state.SupportDuration)
                return DurationStateType;
            return StateType;
        }

        /// <summary>
        /// A null process is ignored. The reference is resolved now, but the run action is looked
        /// up and finished inside the queued work, and if none exists nothing happens.
        /// </summary>
        internal static void FinishRunAction(ProcessReferenceObject process)
        {
            if (process == null)
                return;
            ServerConnection connection = process.Reference.Connection;
            ProcessActionsReference reference = ProcessesReferencesStorage.Get<ProcessActionsReference>(connection, process.Guid);
            ExecuteRequestQueue.ExecuteReferenceAction(connection, ReferenceId, () =>
            {
                RunProcessActionReferenceObject action = reference.GetRunAction(process);
                action?.FinishAction();
            });
        }

        internal static void Finish(ServerConnection connection, Guid processGuid, Guid processActionGuid, DateTime dateTime)
        {
            // An empty action guid returns before any work is queued.
            if (processActionGuid == Guid.Empty)
                return;
            ProcessActionsReference reference = ProcessesReferencesStorage.Get<ProcessActionsReference>(connection, processGuid);
            ExecuteRequestQueue.ExecuteReferenceAction(connection, ReferenceId, () =>
            {
                ProcessActionReferenceObject action = reference.Find(processActionGuid) as ProcessActionReferenceObject;
                action?.FinishAction(dateTime);
            });
        }

        /// <summary>
        /// The guid function is required and is called only inside the queued work. The guid it
        /// yields is therefore the one current when that work runs, not when Finish is called.
        /// </summary>
        internal static void Finish(ServerConnection connection, Guid processGuid, Func<Guid> processActionGuidFunc, DateTime dateTime)
        {
            if (processActionGuidFunc == null)
                throw new ArgumentNullException("processActionGuidFunc");
            ProcessActionsReference reference = ProcessesReferencesStorage.Get<ProcessActionsReference>(connection, processGuid);
            ExecuteRequestQueue.ExecuteReferenceAction(connection, ReferenceId, () =>
            {
                ProcessActionReferenceObject action = reference.Find(processActionGuidFunc()) as ProcessActionReferenceObject;
                action?.FinishAction(dateTime);
            });
        }

        /// <summary>
        /// Adds a parent link between two existing actions and records the transition on it. A
        /// missing transition throws, but a missing action on either side returns silently.
        /// </summary>
        internal void CreateNewHierarchyLink(Guid processActionGuid, Guid parentActionGuid, BranchObject transition,
            ActiveActionReferenceObject activeAction)
        {
            if (transition == null)
                throw new ArgumentNullException("transition");
            ProcessActionReferenceObject processAction = Find(processActionGuid);
            ProcessActionReferenceObject parentAction = Find(parentActionGuid);
            if (processAction == null || parentAction == null)
                return;
            ComplexHierarchyLink hierarchyLink = null;
            try
            {
                hierarchyLink = processAction.CreateParentLink(parentAction);
                SaveHierarchyLink(hierarchyLink, transition, activeAction);
            }
            finally
            {
                // Runs even when saving fails, so that the parent and any link created are dropped
                // from the loaded caches.
                ClearCache(parentAction, hierarchyLink);
            }
        }

        /// <summary>
        /// The parent is resolved before the object is created because CreateReferenceObject takes
        /// it as an argument. Everything that writes data happens inside the queued work.
        /// </summary>
        private T CreateAction<T>(Guid parentActionGuid, bool allowNullParent, ProcessActionType processActionType,
            BranchObject transition, DateTime startTime, ProcessReferenceObject process, ActiveActionReferenceObject activeAction,
            Action<T> onProcessActionCreating = null)
                where T : ProcessActionReferenceObject
        {
            ProcessActionReferenceObject parentAction = GetParentActionForCreate(parentActionGuid, allowNullParent, process);
            T processAction = CreateReferenceObject(parentAction, processActionType) as T;
            ExecuteRequestQueue.ExecuteReferenceAction(Connection, ReferenceId, () =>
            {
                ComplexHierarchyLink hierarchyLink = null;
                try
                {
                    // A parent not found earlier is looked up again here. The save variant also
                    // ends any open edit on it before the link is written.
                    if (parentAction == null)
                        parentAction = GetParentActionForSave(parentActionGuid, allowNullParent, process);
                    // May replace processAction through ref. Because the variable is captured, the
                    // method returns whatever the queued work left in it, provided that work has
                    // run by then.
                    ReferenceObjectExtensions.TryActualBeginChanges(ref processAction, null);
                    processAction.StartTime.Value = startTime;
                    processAction.StorageProcess = process;
                    // A link is written only when both a parent and a transition are known, so run
                    // actions created without a transition get none. An existing link is reopened
                    // for edit rather than duplicated.
                    if (parentAction != null && transition != null)
                    {
                        hierarchyLink = processAction.GetParentLink(parentAction);
                        if (hierarchyLink == null)
                        {
                            hierarchyLink = processAction.CreateParentLink(parentAction);
                        }
                        else
                        {
                            hierarchyLink.BeginChanges();
                        }
                        SaveHierarchyLink(hierarchyLink, transition, activeAction);
                    }
                    // The callback runs before EndChanges, so its edits are saved together with
                    // the start time and the link.
                    onProcessActionCreating?.Invoke(processAction);
                    processAction.EndChanges();
                }
                catch
                {
                    // On failure, an open edit is cancelled and the exception is rethrown.
                    if (processAction != null && processAction.Changing)
                        processAction.CancelChanges();
                    throw;
                }
                finally
                {
                    // The parent may have been replaced by the save lookup, so the cache clear
                    // uses the current value.
                    ClearCache(parentAction, hierarchyLink);
                }
            });
            return processAction;
        }

        /// <summary>
        /// If a parent is required and the guid is empty, the process's run action is used.
        /// Otherwise this is a plain Find on the guid, which may return null;
        /// GetParentActionForSave retries later.
        /// </summary>
        private ProcessActionReferenceObject GetParentActionForCreate(Guid parentActionGuid, bool allowNullParent, ProcessReferenceObject process)
        {
            return (!allowNullParent && parentActionGuid == Guid.Empty)
                ? (ProcessActionReferenceObject)GetRunAction(process)
                : Find(parentActionGuid);
        }

        /// <summary>
        /// Cases: an empty guid with a null parent allowed gives null, and an empty guid otherwise
        /// gives the run action. A given guid is found by Find; if it is not found and a parent is
        /// required, the run action is used instead.
        /// </summary>
        private ProcessActionReferenceObject GetParentActionForSave(Guid parentActionGuid, bool allowNullParent, ProcessReferenceObject process)
        {
            ProcessActionReferenceObject parentAction = null;
            if (parentActionGuid == Guid.Empty)
            {
                if (!allowNullParent)
                    parentAction = GetRunAction(process);
            }
            else
            {
                parentAction = Find(parentActionGuid);
                if (!allowNullParent && parentAction == null)
                    parentAction = GetRunAction(process);
            }
            // An open edit on the parent is ended before the child's link refers to it.
            if (parentAction != null && parentAction.Changing)
                parentAction.EndChanges();
            return parentAction;
        }

        /// <summary>
        /// Stores the transition's name, as resolved for activeAction, and its guid on the link,
        /// then saves it. A failed save cancels the open edit and rethrows.
        /// </summary>
        private static void SaveHierarchyLink(ComplexHierarchyLink hierarchyLink, BranchObject transition, ActiveActionReferenceObject activeAction)
        {
            try
            {
                hierarchyLink.ParameterValues[ProcessActionReferenceObject.ComplexHierarchyLinkParameters.TransitionName].Value = transition.GetName(activeAction);
                hierarchyLink.ParameterValues[ProcessActionReferenceObject.ComplexHierarchyLinkParameters.TransitionGuid].Value = transition.Guid;
                hierarchyLink.EndChanges();
            }
            catch
            {
                if (hierarchyLink.Changing)
                    hierarchyLink.CancelChanges();
                throw;
            }
        }

        private void ClearCache(ProcessActionReferenceObject parentAction, ComplexHierarchyLink hierarchyLink)
        {
            // Run actions stay in the loaded objects, which keeps the fast path in GetRunAction
            // working. Other parents are removed from them.
            if (parentAction != null && !parentAction.Class.IsRunProcessActionType)
                RemoveLoadedObject(parentAction);
            if (hierarchyLink != null)
                RemoveLoadedHierarchyLink(hierarchyLink);
        }

        /// <summary>
        /// Checks go from the most specific type to the least, so a class that answers true to
        /// several flags gets the deepest matching object. A class that is not a ProcessActionType
        /// yields null, and an unmatched one yields a base ProcessActionReferenceObject.
        /// </summary>
        protected override ProcessActionReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            ProcessActionType processActionType = classObject as ProcessActionType;
            if (processActionType == null)
                return null;
            if (processActionType.IsUserStateProcessActionType)
                return new UserStateProcessActionReferenceObject(this);
            if (processActionType.IsDurationStateProcessActionType)
                return new DurationStateProcessActionReferenceObject(this);
            if (processActionType.IsStateProcessActionType)
                return new StateProcessActionReferenceObject(this);
            if (processActionType.IsRunProcessActionType)
                return new RunProcessActionReferenceObject(this);
            return new ProcessActionReferenceObject(this);
        }

        /// <summary>
        /// Requests on this reference may be retried after a deadlock. The property is sealed so
        /// subclasses cannot turn that off.
        /// </summary>
        protected internal sealed override bool CanRetryRequestOnDeadlock
        {
            get { return true; }
        }
    }
}
