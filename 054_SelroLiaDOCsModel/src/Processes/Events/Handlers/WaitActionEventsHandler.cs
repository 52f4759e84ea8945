/*
 * Handles entry into and exit from a "wait action" process state, and registers Enter and Exit for
 * that state type. Enter either starts a fresh waiting active action with a duration timer, or,
 * when the state merges added objects, folds the incoming active action into one already
 * registered and deletes the incoming one; in both paths the object lists are merged by object
 * GUID and saved. Exit removes the finished objects and decides whether the state ends or a branch
 * continues. It then raises decision, do and exit events outside the locks before running
 * transitions. Both methods take the per-process state lock and then the active action lock, in
 * that order.
 */
using System;
using System.Diagnostics;
using System.Linq;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.ProcessActions;
using SelroLia.DOCs.Model.References.ProcessActions.Executors;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
    internal sealed class WaitActionEventsHandler : ProcessSystemEventHandlerProviderItem
    {
        #region Поля

        private const string _enterEventHandlerName = "\"Wait action\" state \"Enter\" event handler";
        private const string _exitEventHandlerName = "\"Wait action\" state \"Exit\" event handler";

        #endregion

        #region Методы

        #region Переопределённые

        /// <inheritdoc/>
        protected override void RegisterDelegates()
        {
            // Both handlers are bound only to the wait action state key; Enter receives plain
            // state data, while Exit receives exit data carrying objects, comment and transition
            // GUIDs.
            Register<EventContext, StateContextData>(Enter, _enterEventHandlerName, StateTypes.Keys.WaitAction);
            Register<EventContext, ExitWaitActionContextData>(Exit, _exitEventHandlerName, StateTypes.Keys.WaitAction);
        }

        #endregion

        #region Процедуры

        /// <summary>
        /// Событие на вход в состояние
        /// </summary>
        /// <param name="context">Контекст события (состояние, активное действие, текущее состояние процесса)</param>
        /// <param name="data">Данные</param>
        public void Enter(EventContext context, StateContextData data)
        {
            // The two locks are always taken in a fixed order, state first and then active action,
            // and Exit takes them in the same order.
            lock (ProcessStateLocker.GetLockObject(data.ProcessGuid, data.StateGuid))
            lock (ProcessStateLocker.GetLockObject(data.ProcessGuid, data.ActiveActionGuid))
            {
                var state = (WaitActionObject)data.State;
                ActiveActionData newActive;
                // An already registered action is looked up only when the state's merge flag is
                // set; null here means a new waiting action is started.
                var registeredAction = state.MergeWhenAddObjects.Value ? ProcessReferenceObject.GetRegisteredAction(data) : null;
                ActiveActionData active;

                // Despite its name, the flag ends up true only on the merge path, where an
                // existing registered action was found, and false after a fresh registration; it
                // gates the main-resource editing below.
                bool isFirstAction = true;
                if (registeredAction == null)
                {
                    Register();
                    var currentDateTime = DateTime.Now;

                    // The timeout is computed from the state's duration field and calendar
                    // relation, then passed to the duration registration below together with the
                    // start time.
                    var timeOutPoint = ProcessNativeManager.CalculateDuration(context, state, WaitActionObject.Fields.Duration, WaitActionObject.Relations.Calendar, false);

                    active = data.ActiveAction.GetData();
                    // The new data is a base copy with comments and objects dropped; the loop
                    // below adds the incoming objects and comments back onto it.
                    newActive = active.CopyBase();
                    newActive.Comments = null;
                    newActive.ObjectsList = null;

                    isFirstAction = false;

                    // If the enter-state event reports failure, the method returns before the
                    // duration timer is registered and nothing is saved.
                    if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.EnterStateEvent, context, false, false))
                    {
                        return;
                    }

                    EventsManager.Duration.Register(data, currentDateTime, timeOutPoint);

                    // With no earlier action, the current active action itself becomes the one
                    // saved below.
                    registeredAction = data.ActiveAction;
                }
                else
                {
                    // The incoming action must differ from the registered one, since it is deleted
                    // right after its data is read.
                    Debug.Assert(registeredAction != data.ActiveAction);

                    // The transition is read before deletion because it is needed to link the
                    // incoming action under the registered one in the action hierarchy; a missing
                    // transition aborts with an exception.
                    var transition = data.ActiveAction.TryGetTransition() ?? throw new InvalidOperationException("Null active action transition");

                    active = data.ActiveAction.GetData();
                    ActiveActionManager.TryDelete(data.ActiveAction, data.ProcessGuid);

                    newActive = registeredAction.GetData();
                    ProcessesReferencesStorage.Get<ProcessActionsReference>(data).CreateNewHierarchyLink(newActive.ActionGuid, active.ActionGuid, transition, data.ActiveAction);

                    if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.WaitActionAddObjectsEvent, context, false, false))
                    {
                        return;
                    }
                }

                if (isFirstAction)
                {
                    // On the merge path the registered action's process action is opened for
                    // editing so engaged objects can become its main storage resources; EndChanges
                    // commits, and the catch block cancels if an exception occurs while still
                    // changing.
                    newActive.Action.BeginChanges(false);
                }

                try
                {
                    // The snapshot of existing resources is read only when merging; it stays null
                    // otherwise and is only used under the same isFirstAction condition.
                    var resources = isFirstAction ? newActive.Action.StorageMainResources : null;

                    // The storage comes from the process reference when a process is attached,
                    // otherwise it is looked up from the data.
                    var storage = data.Process?.Reference.Storage ?? ProcessesReferencesStorage.GetStorage(data);

                    ObjectInfo.RefreshData(active.ObjectsList, data.Connection, false, storage);

                    // Objects are merged by ObjectGuid: an unknown object is added as a copy, and
                    // a known one can only move from not engaged to engaged, never back. Example:
                    // registered holds A (not engaged), incoming holds A (engaged) and B; the
                    // result is A engaged plus a copy of B.
                    foreach (var objectInfo in active.ObjectsList)
                    {
                        var item = newActive.ObjectsList.FirstOrDefault(oi => oi.ObjectGuid == objectInfo.ObjectGuid);
                        if (item == null)
                        {
                            newActive.ObjectsList.Add(ObjectInfo.Create(objectInfo));
                        }
                        else if (item.IsEngaged == false && objectInfo.IsEngaged)
                        {
                            item.IsEngaged = objectInfo.IsEngaged;
                        }

                        // Engaged objects not yet among the main resources are added, checked
                        // against the snapshot, so a GUID already present is not added again.
                        if (isFirstAction && objectInfo.IsEngaged &&
                            !resources.Any(ro => ro.Guid == objectInfo.ObjectGuid))
                        {
                            newActive.Action.AddStorageMainResource(objectInfo.ReferenceObject);
                        }
                    }

                    newActive.AddComments(active.Comments);

                    if (isFirstAction)
                    {
                        newActive.Action.EndChanges();
                    }
                }
                catch
                {
                    if (isFirstAction && newActive.Action.Changing)
                    {
                        newActive.Action.CancelChanges();
                    }
                    throw;
                }

                // SaveData takes the action by ref and may replace it; the updated reference is
                // the one Exit is called with below. A failed save throws.
                if (!ActiveActionManager.SaveData(ref registeredAction, newActive))
                {
                    throw new InvalidOperationException();
                }

                // With no objects left to wait for, the state exits at once on the saved action.
                if (newActive.ObjectsList.Count == 0)
                {
                    data.State.Exit(registeredAction);
                }
            }
        }

        /// <summary>
        /// Событие на выход из состояния
        /// </summary>
        /// <param name="context">Контекст события (состояние, активное действие, текущее состояние процесса)</param>
        /// <param name="data">Данные</param>
        public void Exit(EventContext context, ExitWaitActionContextData data)
        {
            var state = data.State;
            // Only the first transition GUID is used; with none, FirstOrDefault yields Guid.Empty
            // and no transition is looked up.
            var transitionGuid = data.TransitionGuids.FirstOrDefault();
            var transition = transitionGuid == Guid.Empty ? null : state.BranchesReference.Find(transitionGuid);
            // Without a transition the state is treated as ending the previous state (needExit
            // true); a found transition decides by its EndPreviousState value.
            var needExit = transition?.EndPreviousState.Value ?? true;

            ActiveActionReferenceObject activeAction;
            ExitWaitActionContextData newData;
            lock (ProcessStateLocker.GetLockObject(data.ProcessGuid, data.StateGuid))
            lock (ProcessStateLocker.GetLockObject(data.ProcessGuid, data.ActiveActionGuid))
            {
                // The action is reloaded under the locks so the checks and edits work on the
                // latest stored data; if CheckExecuting rejects it, the method returns without
                // changes.
                data.ActiveAction.Reload();
                var stateData = data.ActiveAction.GetData();

                if (!CheckExecuting(stateData))
                {
                    return;
                }

                UpdateVariables();
                UpdateLocalVariables(ref stateData, false);
                SetNextUsers();

                if (!string.IsNullOrEmpty(data.Comment))
                {
                    // A non-empty free-text comment is appended as a new CommentInfo authored by
                    // the executor.
                    data.Comments = data.Comments.Append(new CommentInfo(data.ExecutorGuid, data.Comment, true)).ToArray();
                }

                if (needExit)
                {
                    // The submitted objects are removed by GUID from the current action's list
                    // only when the state ends.
                    foreach (var objectInfo in data.Objects)
                    {
                        stateData.ObjectsList.RemoveAll(oi => oi.ObjectGuid == objectInfo.ObjectGuid);
                    }
                }

                if (!ActiveActionManager.TrySaveData(data.ActiveAction, stateData))
                {
                    throw new InvalidOperationException();
                }

                if (stateData.Action is UserStateProcessActionReferenceObject processAction)
                {
                    UpdateProcessAction(processAction, data, transitionGuid);
                }

                // The action stops waiting and is unregistered when the state ends and either the
                // data demands exit or no engaged object remains. Otherwise work continues on the
                // last object returned by Branch(2), with the context data copied for it. Example:
                // with A and B both engaged and A submitted, B stays engaged, so unless NeedExit
                // is set the branch path is taken.
                if (needExit && (stateData.NeedExit || !stateData.ObjectsList.Any(o => o.IsEngaged)))
                {
                    Unregister(false);

                    activeAction = data.ActiveAction;
                    newData = data;
                }
                else
                {
                    activeAction = data.ActiveAction.Branch(2).Last();
                    newData = data.Copy(activeAction);
                }

                var newActiveData = activeAction.GetData();

                // The target list is rebuilt as the submitted objects followed by the target's
                // previously non-engaged objects; its engaged objects are dropped.
                var objects = newActiveData.ObjectsList.Where(o => !o.IsEngaged).ToArray();
                newActiveData.ObjectsList.Clear();
                newActiveData.AddObjects(data.Objects);
                newActiveData.AddObjects(objects);
                EventsManager.ActiveActions.AddComments(activeAction, newActiveData, newData, false);

                if (!ActiveActionManager.SaveData(ref activeAction, newActiveData))
                {
                    throw new InvalidOperationException();
                }
            }

            // Events are raised after the locks are released, in the order decision branch (only
            // with a transition), do, and exit state. If any one reports failure, the rest are
            // skipped, along with ApplyChanges and the transitions.
            if (transition != null && !ProcessEventContext.RaiseEvent(ProcessEventsProvider.MakeDecisionBranchEvent, newData, transition, false, true))
            {
                return;
            }

            if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.WaitActionDoEvent, newData, state, false, true))
            {
                return;
            }

            // The exit-state event is raised only when no branch was taken, that is, when the
            // original active action is still the target.
            if (data.ActiveAction == activeAction)
            {
                if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.ExitStateEvent, newData, state, false, true))
                {
                    return;
                }
            }

            ApplyChanges(newData);
            activeAction.GoTransitions(newData);
        }

        /// <summary>
        /// Adds the submitting user as an executor of the process action when not already one, then
        /// records executor and comment events.
        /// </summary>
        private static void UpdateProcessAction(UserStateProcessActionReferenceObject processAction, ExitWaitActionContextData data, Guid transitionGuid)
        {
            var executors = processAction.ExecutorsLink.OfType<ExecutorReferenceObject>().Select(e => e.StorageUser).ToArray();

            // The result is empty when the executor is already listed, otherwise it is the single
            // data.Executor; the null filter drops a missing executor so no empty executor object
            // is created.
            var newExecutors = executors.Any(o => o.Guid == data.ExecutorGuid) ? Array.Empty<User>() : new[] { data.Executor };
            newExecutors = newExecutors.Where(e => e != null).ToArray();

            if (newExecutors.Length != 0)
            {
                var reference = (References.ProcessActions.Executors.ExecutorsReference)processAction.ExecutorsLink.LinkReference;

                var classObject = reference.Classes.Find(ExecutorTypes.Keys.ExecutorType);

                processAction.Modify(pa =>
                {
                    foreach (var user in newExecutors)
                    {
                        // Each new executor object is created from the executor class of the
                        // executors reference, and its storage user is set inside the process
                        // action's Modify call.
                        var executor = reference.CreateReferenceObject((ClassObject)classObject);
                        executor.TryEndChanges(r => executor.StorageUser = user);
                    }
                }, true, false, false);
            }

            EventsManager.Executors.Register(data.Executor, data.ProcessGuid, data.StateGuid, transitionGuid);
            EventsManager.Comments.Register(processAction, data, true);
        }

        #endregion

        #endregion
    }
}
