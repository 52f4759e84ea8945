/*
 * Handles the Enter and Exit events of the Parametrization process state. On enter it writes the
 * values described by each changed-parameter entry into the parameters or to-one links of the
 * engaged objects of the active action. On exit it finishes the state and runs its transitions.
 * Enter raises the plain enter event, rejects a parametrization with no changed parameters, calls
 * ChangeParameters and then begins the exit. ChangeParameters opens edits along each affected
 * object's master chain with RecursiveBeginChanges, closes the nested levels with
 * RecursiveEndChanges and ends each master once per object. It checks in the masters it checked
 * out, or cancels them and undoes the checkouts if anything throws.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Parameters.Converters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;

using Resource = SelroLia.DOCs.Resources.Strings.Texts;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
    /// <summary>
    /// Both delegates are registered only for the Parametrization state key, so this handler serves
    /// no other state.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
    internal sealed class ParametrizationEventsHandler : ProcessSystemEventHandlerProviderItem
    {
        /// <summary>
        /// These display names are used only as the name argument passed to Register in
        /// RegisterDelegates.
        /// </summary>
        private const string _enterEventHandlerName = "\"Parametrization\" state \"Enter\" event handler";
        private const string _exitEventHandlerName = "\"Parametrization\" state \"Exit\" event handler";

        /// <summary>
        /// Enter is bound to StateContextData and Exit to ExitStateContextData, both under the same
        /// state key, so each delegate receives its own kind of context data.
        /// </summary>
        protected override void RegisterDelegates()
        {
            Register<EventContext, StateContextData>(Enter, _enterEventHandlerName, StateTypes.Keys.Parametrization);
            Register<EventContext, ExitStateContextData>(Exit, _exitEventHandlerName, StateTypes.Keys.Parametrization);
        }

        public void Enter(EventContext context, StateContextData data)
        {
            // Register runs first, before any of the early returns below, so it happens on every
            // Enter; Exit pairs it with Unregister(true).
            Register();

            // ProvideMacroExit wraps the raising of the plain enter-state event; a false result
            // ends Enter here, with no parameter changed and the exit not begun.
            if (!context.ProvideMacroExit(() => ProcessEventContext.RaiseEvent(ProcessEventsProvider.EnterPlainStateEvent, context, false)))
            {
                return;
            }

            // A parametrization with no changed parameters is an error. The exception is first
            // offered to EventsManager.Exceptions.Throw with the state data and is thrown here
            // only when that call returns false. Either way Enter stops without changing anything
            // or starting the exit.
            if (!((ParametrizationObject)context.ReferenceObject).ExistChangedParameters)
            {
                InvalidParametersException exception = new InvalidParametersException();
                if (!EventsManager.Exceptions.Throw(data, exception))
                {
                    throw exception;
                }

                return;
            }

            // Parameters are changed before ExitBegin, so the state starts leaving only after
            // every change has been applied and checked in; an exception from ChangeParameters
            // propagates and the exit is never begun.
            ChangeParameters(context, data);

            context.ExitBegin(data);
        }

        public void Exit(EventContext context, ExitStateContextData data)
        {
            // These four calls run before the exit event is raised, so they happen even when that
            // event returns false and the transitions are skipped.
            UpdateLocalVariables(true);
            SetNextObjects(true);
            UpdateComments(true);
            Unregister(true);

            // A false result stops the exit before ApplyChanges and GoTransitions, so the process
            // does not move on from this state.
            if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.ExitStateEvent, context, false))
            {
                return;
            }

            // The exit data's changes are applied before GoTransitions, so transitions run with
            // them in place.
            ApplyChanges(data);

            data.ActiveAction.GoTransitions(data);
        }

        [SuppressMessage("Microsoft.Usage", "CA2202:DoNotDisposeObjectsMultipleTimes")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void ChangeParameters(EventContext context, StateContextData data)
        {
            ParametrizationObject parametrization = context.ReferenceObject as ParametrizationObject;
            ActiveActionData action = data.ActiveAction.GetData();
            // The storage comes from the running process when there is one and otherwise from
            // ProcessesReferencesStorage; it is used later to resolve the main object named in a
            // link value.
            ReferencesStorage storage = data.Process?.Reference.Storage ??
                                        ProcessesReferencesStorage.GetStorage(data);

            // The object list is refreshed once, before the loop, and every changed parameter then
            // scans the same refreshed list.
            ObjectInfo.RefreshData(action.ObjectsList, data.Connection, false, storage);

            // This list collects masters that RecursiveBeginChanges checked out. On success they
            // are checked in together at the end. On failure their changes are cancelled and their
            // checkouts undone.
            List<ReferenceObject> objectsToCheckIn = new List<ReferenceObject>();

            try
            {
                foreach (var changedParameter in parametrization.ChangedParameters)
                {
                    // First, getting all parameter values
                    string parameterValue = changedParameter.Value;
                    // isParameterChanged limits the value lookup from the event context to at most
                    // once per changed parameter: the first object that gets that far fetches it,
                    // and the remaining objects reuse it.
                    bool isParameterChanged = false;
                    Guid typeGuid;
                    string parameterPath = string.Empty;
                    var parameter = changedParameter;

                    bool hasReference = false;
                    Guid refObjectGuid;

                    // A Reference value in the event context overrides the entry's own
                    // ReferenceGuid; if that value is present but is not a ReferenceInfo, the
                    // whole entry is skipped.
                    if (EventsManager.EventContext.ExistParameterValue(parameter, ChangedParameterObject.Fields.Reference))
                    {
                        hasReference = true;
                        var reference = EventsManager.EventContext.GetParameterValue(parameter, ChangedParameterObject.Fields.Reference);
                        if (!(reference is ReferenceInfo referenceInfo))
                        {
                            continue;
                        }

                        refObjectGuid = referenceInfo.Guid;
                    }
                    else
                    {
                        refObjectGuid = changedParameter.ReferenceGuid;
                    }

                    // Type filter: an ObjectType value in the event context wins, and a value that
                    // is not a ClassObject gives Guid.Empty, meaning no filter. Without it, a
                    // reference-bound entry gets no type filter, and any other entry uses the type
                    // stored on the entry.
                    if (EventsManager.EventContext.ExistParameterValue(parameter, ChangedParameterObject.Fields.ObjectType))
                    {
                        var classData = (EventsManager.EventContext.GetParameterValue(parameter, ChangedParameterObject.Fields.ObjectType) as ClassObject);
                        typeGuid = classData?.Guid ?? Guid.Empty;
                    }
                    else
                    {
                        if (hasReference)
                        {
                            typeGuid = Guid.Empty;
                        }
                        else
                        {
                            typeGuid = GetGuid(changedParameter.ObjectType);
                        }
                    }

                    // Only entries without a reference get a path, either a ReferencePath from the
                    // event context or the stored path text; with a reference neither is read, so
                    // path stays null and parameterPath keeps its initial value.
                    ReferencePath path = null;
                    if (!hasReference)
                    {
                        if (context.ExistParameterValue(parameter, ChangedParameterObject.Fields.Parameter))
                        {
                            path = context.GetParameterValue(parameter, ChangedParameterObject.Fields.Parameter) as ReferencePath;
                        }
                        else
                        {
                            parameterPath = changedParameter.ParameterPath.Value;
                        }
                    }

                    // A ready path is used as is; otherwise the text is parsed against the
                    // connection, and a failed or null parse skips the entry without touching any
                    // object.
                    if ((path != null) || (ReferencePath.TryParse(parameterPath, context.Connection, out path) && (path != null)))
                    {
                        // Each engaged object of the action is a candidate. It must match the
                        // reference group when refObjectGuid is set and inherit the class when
                        // typeGuid is set. For example, with typeGuid Empty and refObjectGuid set,
                        // only objects whose reference's parameter group has that guid are
                        // changed, whatever their class.
                        foreach (ObjectInfo info in action.ObjectsList)
                        {
                            if (!info.IsEngaged)
                            {
                                continue;
                            }

                            var ro = info.ReferenceObject;
                            if (ro == null)
                            {
                                continue;
                            }

                            if (refObjectGuid != Guid.Empty)
                            {
                                if (ro.Reference.ParameterGroup.Guid != refObjectGuid)
                                {
                                    continue;
                                }
                            }

                            if ((typeGuid != Guid.Empty) && !ro.Class.IsInherit(typeGuid))
                            {
                                continue;
                            }

                            // The path is cloned per object because the link branch shortens it
                            // with RemoveLast; shortening the shared path would leave a wrong path
                            // for the next object.
                            ReferencePath p = path.Clone();

                            // This list holds the masters touched for this object, without
                            // duplicates, so each gets EndChanges once after all its parameters or
                            // links are set.
                            List<ReferenceObject> tempReferenceObjects = new List<ReferenceObject>();

                            // A parameter item at the end of the path means values are written
                            // into parameters; any other item goes to the link branch.
                            if (p.CurrentItem is ParameterPathItem parameterItem)
                            {
                                // It is simpler.
                                // We need to find a path
                                //      to the parameter
                                //      or to the collection of parameters
                                //      or to the object
                                // If it leads us to the parameter(s), it is just value changing
                                // If it leads us to the object(s), it should be recursive changing

                                var objectValue = ro.GetObjectValue(p, false);
                                if (objectValue == ObjectValue.Null)
                                {
                                    continue;
                                }

                                // The path must resolve to one parameter or a collection of them.
                                // In a collection, entries that are not parameters are dropped. A
                                // single non-parameter value or an empty result skips the object.
                                List<Parameter> parameters = null;

                                // objectValue is MUST be parameter or collection containig parameter(s)
                                if (objectValue.IsCollection)
                                {
                                    var collection = (ListObjectValueCollection)objectValue;
                                    parameters = collection.Values.OfType<ObjectValue>().Where(o => o.IsParameter).Select(o => ((ParameterObjectValue)o).Parameter).ToList();
                                }
                                else
                                {
                                    if (!objectValue.IsParameter)
                                    {
                                        continue;
                                    }

                                    parameters = new List<Parameter> { ((ParameterObjectValue)objectValue).Parameter };
                                }

                                if (parameters.IsNullOrEmpty())
                                {
                                    continue;
                                }

                                // A Value from the event context replaces the entry's own value
                                // for this and later objects. For a reference-bound entry with no
                                // Value in the context, break leaves the object loop, so no object
                                // is changed for that entry.
                                if (!isParameterChanged)
                                {
                                    if (EventsManager.EventContext.ExistParameterValue(parameter,
                                                            ChangedParameterObject.Fields.Value))
                                    {
                                        parameterValue =
                                            new ParameterChangeEventContext(EventsManager.EventContext)
                                                .GetParameterValue(parameter, ChangedParameterObject.Fields.Value) as string;
                                    }
                                    else if (hasReference)
                                    {
                                        break;
                                    }

                                    isParameterChanged = true;
                                }

                                // But we need the value specified in the task
                                // So parse value to the type of the current path item. The item MUST be a ParameterPathItem
                                if (!parameterItem.Parameter.Type.TryParse(parameterValue, CultureInfo.InvariantCulture, out object castedParameterValue))
                                {
                                    continue;
                                }

                                foreach (Parameter p2 in parameters)
                                {
                                    ReferenceObject record = null;
                                    ComplexHierarchyLink link = null;

                                    // Get the entity that has this parameter
                                    if (p2.Owner is ReferenceObjectParameters referenceParameters)
                                    {
                                        record = referenceParameters.Object;
                                    }
                                    else
                                    {
                                        if (p2.Owner is ComplexHierarchyLinkParameters hierarchyLinkParameters)
                                        {
                                            link = hierarchyLinkParameters.Link;
                                        }
                                        else
                                        {
                                            throw new InvalidOperationException(p2.Owner?.GetType().FullName);
                                        }
                                    }

                                    // For a link owner, record is null, so nothing is checked out
                                    // and checkedOut is false.
                                    RecursiveBeginChanges(record, out bool checkedOut);

                                    if ((link != null) && (!link.Changing))
                                    {
                                        link.BeginChanges();
                                    }

                                    try
                                    {
                                        p2.Value = castedParameterValue ?? p2.ParameterInfo.DefaultValue;

                                        if (link != null)
                                        {
                                            link.EndChanges();
                                        }

                                        // RecursiveEndChanges ends the nested levels and returns
                                        // the master, still in change mode, so record now names
                                        // the master that is later ended and possibly checked in.
                                        record = RecursiveEndChanges(record);
                                    }
                                    catch
                                    {
                                        if (link != null)
                                        {
                                            link.CancelChanges();
                                        }

                                        // On failure the link is cancelled, then the nested chain
                                        // up to the master, then the master itself. A master this
                                        // step checked out joins objectsToCheckIn so the outer
                                        // catch undoes its checkout after the exception is
                                        // rethrown.
                                        ReferenceObject master = GetMaster(record);
                                        RecursiveCancelChanges(record);

                                        // The master opened by the chain is cancelled here,
                                        // since RecursiveCancelChanges stops before it.
                                        if (master != null && master.Changing)
                                        {
                                            master.CancelChanges();
                                        }

                                        if (checkedOut && master != null)
                                        {
                                            objectsToCheckIn.Add(master);
                                        }

                                        throw;
                                    }

                                    // Only masters this handler checked out are added; masters
                                    // already held by the current user, or whose reference lacks
                                    // desktop support, are not.
                                    if (checkedOut)
                                    {
                                        objectsToCheckIn.Add(record);
                                    }

                                    // The Count test only shortcuts the reference-equality search;
                                    // a master shared by several parameters is collected once.
                                    if (record != null && (tempReferenceObjects.Count == 0 || tempReferenceObjects.FirstOrDefault(o => o == record) == null))
                                    {
                                        tempReferenceObjects.Add(record);
                                    }
                                }
                            }
                            else
                            {
                                // otherwise, we need the value as it is defined in the search path (e.g. "[link guid]" or "[object guid]")
                                LinkPathItem linkItem = p.CurrentItem as LinkPathItem;
                                // Link branch: the path ends in a link item, and the change sets
                                // the object at the far end of a to-one link.
                                if (linkItem != null)
                                {
                                    // Get the group (e.g. "file")
                                    GroupPathItem groupItem = linkItem as GroupPathItem;

                                    // These are the objects whose link will be set: ro itself when
                                    // the path has two items, otherwise the objects reached by the
                                    // path without its link part. Only to-one groups are handled;
                                    // any other group skips the object.
                                    List<ReferenceObject> objectsToRelate = null;

                                    // for getting the link objects to change we need to find the path to the previous object
                                    // and then get all the linked objects and modify them
                                    if (!groupItem.Group.IsLinkToOne)
                                    {
                                        continue;
                                    }

                                    ReferenceObject linkedObject;

                                    if (p.Count == 2)
                                    {
                                        // this is a link to this object
                                        objectsToRelate = new List<ReferenceObject>() { ro };
                                    }
                                    else
                                    {
                                        // Dropping the last item leaves the path to the objects
                                        // that own the link. If what remains ends in a group right
                                        // after a linked-object item, that group is dropped too,
                                        // so the path ends on objects.
                                        p.RemoveLast();
                                        if (p.CurrentItem is GroupPathItem && p.Count > 1 && (p[p.Count - 2] is LinkedObjectPathItem))
                                        {
                                            p.RemoveLast();
                                        }

                                        ObjectValue linkedObjectValue = ro.GetObjectValue(p, false);
                                        if (linkedObjectValue == ObjectValue.Null)
                                        {
                                            continue;
                                        }

                                        // We MUST get an object or a collection of objects
                                        // Other cases are impossible
                                        if (linkedObjectValue.IsCollection)
                                        {
                                            // A collection keeps only its object values; a single
                                            // value that is not an object skips this object.
                                            var collection = (ListObjectValueCollection)linkedObjectValue;
                                            objectsToRelate = collection.Values.OfType<ObjectValue>().Where(o => o.IsObject).Select(o => ((ReferenceObjectValue)o).Object).ToList();
                                        }
                                        else
                                        {
                                            if (!linkedObjectValue.IsObject)
                                            {
                                                continue;
                                            }

                                            objectsToRelate = new List<ReferenceObject>() { ((ReferenceObjectValue)linkedObjectValue).Object };
                                        }
                                    }

                                    if (objectsToRelate.IsNullOrEmpty())
                                    {
                                        continue;
                                    }

                                    linkedObject = null;
                                    // Unlike the parameter branch, the flag is set before the
                                    // lookup, with the same effect: the value is fetched at most
                                    // once, and a reference-bound entry without a context Value
                                    // breaks out of the object loop.
                                    if (!isParameterChanged)
                                    {
                                        isParameterChanged = true;
                                        if (EventsManager.EventContext.ExistParameterValue(parameter, ChangedParameterObject.Fields.Value))
                                        {
                                            parameterValue =
                                            new LinkChangeEventContext(EventsManager.EventContext)
                                                .GetParameterValue(parameter, ChangedParameterObject.Fields.Value) as string;
                                        }
                                        else if (hasReference)
                                        {
                                            break;
                                        }
                                    }

                                    // The value names the new linked object as a main object guid
                                    // and a linked object guid joined by a dot, each optionally
                                    // bracketed. For "[A].[B]" the split gives "[A]" and "[B]",
                                    // the brackets are trimmed, A is looked up in storage and B is
                                    // found from that record. Any other shape, unparsable guid or
                                    // missing object skips the object; an empty value leaves
                                    // linkedObject null.
                                    if (!string.IsNullOrEmpty(parameterValue))
                                    {
                                        // Try to separate main object guid and linked object guid
                                        string[] guids = parameterValue.Split('.');
                                        if (guids.Length != 2)
                                        {
                                            continue;
                                        }

                                        Guid mainObjectGuid = Guid.Empty;
                                        Guid linkObjectGuid = Guid.Empty;

                                        if (!Guid.TryParse(guids[0].Trim('[', ']'), out mainObjectGuid) ||
                                            !Guid.TryParse(guids[1].Trim('[', ']'), out linkObjectGuid))
                                        {
                                            continue;
                                        }

                                        // get main object and link
                                        var storageRecord = storage.Get(mainObjectGuid, false);
                                        if (storageRecord == null)
                                        {
                                            continue;
                                        }

                                        linkedObject = storageRecord.Find(linkObjectGuid);
                                        if (linkedObject == null)
                                        {
                                            continue;
                                        }

                                        // If the linked object is a user, We need to substitute user with the current one
                                        if (linkedObject is UserReferenceObject linkedUser && !linkedUser.IsUser)
                                        {
                                            linkedObject = data.Process.GetUser(linkedUser);
                                        }
                                    }

                                    // Each target is opened through its master chain. The link is
                                    // set only when the target's to-one groups contain the path's
                                    // group; otherwise the target is just opened and closed.
                                    // Masters are collected as in the parameter branch.
                                    foreach (ReferenceObject linkedObjectItem in objectsToRelate)
                                    {
                                        ReferenceObject record = linkedObjectItem;

                                        RecursiveBeginChanges(record, out bool checkedOut);

                                        try
                                        {
                                            if (record.Links.ToOne.LinkGroups.Contains(linkItem.Group))
                                            {
                                                record.SetStorageLinkedObject(linkItem.Group, linkedObject, true);
                                            }

                                            record = RecursiveEndChanges(record);
                                        }
                                        catch
                                        {
                                            // This is the same rollback as in the parameter
                                            // branch, without a link to cancel.
                                            ReferenceObject master = GetMaster(record);
                                            RecursiveCancelChanges(record);

                                            if (master != null && master.Changing)
                                            {
                                                master.CancelChanges();
                                            }

                                            if (checkedOut && master != null)
                                            {
                                                objectsToCheckIn.Add(master);
                                            }

                                            throw;
                                        }

                                        if (checkedOut)
                                        {
                                            objectsToCheckIn.Add(record);
                                        }

                                        if (record != null && (tempReferenceObjects.Count == 0 || tempReferenceObjects.FirstOrDefault(o => o == record) == null))
                                        {
                                            tempReferenceObjects.Add(record);
                                        }
                                    }
                                }
                            }

                            // Each master collected for this object gets EndChanges once, after
                            // all writes to it have succeeded.
                            tempReferenceObjects.ForEach(o => o.EndChanges());
                        }
                    }
                }

                // All checked-out masters are checked in with one call, and only after every entry
                // has been processed.
                if (objectsToCheckIn.Count > 0)
                {
                    Desktop.Desktop.CheckIn(objectsToCheckIn, Resource.BusinessProcessesText, false);
                }
            }
            catch
            {
                // On any failure, every collected master still in change mode is cancelled, and
                // then UndoCheckOut is called for the whole list before the exception is rethrown.
                foreach (ReferenceObject ro in objectsToCheckIn)
                {
                    if (ro.Changing)
                    {
                        ro.CancelChanges();
                    }
                }

                if (objectsToCheckIn.Count > 0)
                {
                    Desktop.Desktop.UndoCheckOut(objectsToCheckIn);
                }

                throw;
            }
        }

        /// <summary>
        /// Opens a change session along the master chain. The recursion climbs to the master first
        /// and checks it out when its reference supports desktop and the current user does not hold
        /// it. Changes then begin on the way back down, master first. For child then master:
        /// checkout of master, BeginChanges on master, then on child. checkedOut tells whether this
        /// call checked the master out; null gives false.
        /// </summary>
        private void RecursiveBeginChanges(ReferenceObject ro, out bool checkedOut)
        {
            if (ro == null)
            {
                checkedOut = false;
                return;
            }

            if (ro.IsMaster)
            {
                if (ro.Reference.ParameterGroup.SupportsDesktop && !ro.IsCheckedOutByCurrentUser)
                {
                    ro.CheckOut(false);
                    checkedOut = true;
                }
                else
                {
                    checkedOut = false;
                }
            }
            else
            {
                RecursiveBeginChanges(ro.MasterObject, out checkedOut);
            }

            if (!ro.Changing)
            {
                // Objects already in change mode are not reopened; TryActualBeginChanges may
                // replace the local ro through ref, and the caller never sees that replacement.
                ReferenceObjectExtensions.TryActualBeginChanges(ref ro, null);
            }
        }

        /// <summary>
        /// Ends changes from ro up to, but not including, the master and returns the master. It
        /// returns ro itself when ro is a master or null, and null when the chain runs out before a
        /// master. The master stays open so several writes can share one session.
        /// </summary>
        private ReferenceObject RecursiveEndChanges(ReferenceObject ro)
        {
            if (ro == null || ro.IsMaster)
            {
                return ro;
            }

            ro.EndChanges();

            return RecursiveEndChanges(ro.MasterObject);
        }

        /// <summary>
        /// Cancels changes from ro up to the master but leaves the master alone, so callers cancel
        /// it separately; an object not in change mode is passed over and the climb continues.
        /// </summary>
        private void RecursiveCancelChanges(ReferenceObject ro)
        {
            if (ro == null || ro.IsMaster)
            {
                return;
            }

            if (ro.Changing)
            {
                ro.CancelChanges();
            }

            RecursiveCancelChanges(ro.MasterObject);
        }

        /// <summary>
        /// Returns the first master up the chain of the object, or null when given null.
        /// </summary>
        private static ReferenceObject GetMaster(ReferenceObject ro)
        {
            // If a MasterObject along the way is null, the loop ends there and null is returned.
            while (ro != null && !ro.IsMaster)
            {
                ro = ro.MasterObject;
            }

            return ro;
        }
    }
}
