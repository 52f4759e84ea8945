/*
 * Collects which parts of a reference to include when its data is exported, and turns that choice
 * into a data-layer ExportDataReferenceSettings through ToServerSettings. Each instance is bound
 * to one ParameterGroup, MasterGroup, which comes from Create, CreateAsync or, for nested
 * one-to-many tables, AddObjectList. Most Add methods first resolve the id, Guid or object against
 * MasterGroup or its HierarchyGroup, and return null or false when it is not found there. Each
 * section pairs an IncludeAll flag, true by default, with a set or dictionary of chosen items.
 * ToServerSettings writes a section only when its flag is false, so a selection takes effect only
 * after the flag is cleared. Views are loaded once from the connection's SettingsManager and
 * cached so they can be validated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Model.DataExchange.Settings
{
    using System.Diagnostics.CodeAnalysis;
    using System.Threading;
    using System.Threading.Tasks;
    using Common.Extensions;
    using Configuration;
    using Configuration.Dialogs;
    using Data;
    using Model.References;
    using References.Events;
    using Resources.Strings;
    using Structure;
    using Classes;
    using Signatures;
    using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;
    using ParameterGroupEventHandler = SelroLia.DOCs.Model.References.Events.ParameterGroupEventHandler;
    using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;
    using GroupActivityStatus = SelroLia.DOCs.Model.Structure.GroupActivityStatus;

    /// <summary>
    /// Instances come only from the static factories and AddObjectList, because the constructor is
    /// private. Classes, dialog groups, links, object lists, parameter groups, parameters, events
    /// and event handlers are stored by integer Id, so adding one item by id, by Guid and by object
    /// yields a single entry.
    /// </summary>
    public sealed class ExportReferenceSettings
    {
        /// <summary>
        /// Access ids are stored as given, with no check against MasterGroup.
        /// </summary>
        private readonly HashSet<int> _accesses = new HashSet<int>();

        public IReadOnlyCollection<int> Accesses => _accesses;

        public bool HasAccesses => _accesses.Count > 0;

        /// <summary>
        /// Returns false when the id is already present, because HashSet.Add ignores duplicates.
        /// </summary>
        public bool AddAccess(int id) => _accesses.Add(id);
        
        /// <summary>
        /// A null array goes straight into foreach and throws NullReferenceException. The results
        /// of the single adds are discarded, so duplicates pass silently.
        /// </summary>
        public void AddAccesses(params int[] ids)
        {
            foreach (var id in ids)
                AddAccess(id);
        }
        
        public void AddAccesses(IEnumerable<int> ids)
        {
            // A null sequence is treated as empty instead of throwing, and every IEnumerable bulk
            // overload below does the same.
            if (ids is null) return;
            foreach (var id in ids)
                AddAccess(id);
        }

        public bool ContainsAccess(int id) => _accesses.Contains(id);

        public bool RemoveAccess(int id) => _accesses.Remove(id);

        /// <summary>
        /// True by default, which leaves Accesses unset in ToServerSettings, so ids added above
        /// have no effect until this is set to false. With false and no ids, an empty set is sent.
        /// </summary>
        public bool IncludeAllAccesses { get; set; } = true;

        /// <summary>
        /// Keyed by class Id. The values are created here from the resolved ClassObject, and
        /// ToServerSettings also reads their own event-handler flags.
        /// </summary>
        private readonly Dictionary<int, ExportClassSettings> _classes = new Dictionary<int, ExportClassSettings>();

        public IReadOnlyCollection<ExportClassSettings> Classes => _classes.Values;

        public bool HasClasses => _classes.Count > 0;

        /// <summary>
        /// Resolves the id through MasterGroup.Classes.AllClasses before touching the dictionary,
        /// so an id unknown to the reference returns null. A known id returns the settings object
        /// stored earlier, or else a new one. The returned instance is the one kept in the
        /// dictionary, so callers can refine it in place.
        /// </summary>
        public ExportClassSettings AddClass(int id)
        {
            var classObject = MasterGroup.Classes.AllClasses.Find(id);
            if (classObject is null)
                return null;
            if (_classes.TryGetValue(id, out var classSettings))
                return classSettings;
            classSettings = new ExportClassSettings(classObject);
            _classes.Add(id, classSettings);
            return classSettings;
        }
        
        public void AddClasses(params int[] ids)
        {
            foreach (var id in ids)
                AddClass(id);
        }
        
        public void AddClasses(IEnumerable<int> ids)
        {
            if (ids is null) return;
            foreach (var id in ids)
                AddClass(id);
        }

        /// <summary>
        /// Keys the entry by the found class's Id rather than by the Guid, so AddClass(guid)
        /// followed by AddClass(id) for the same class returns the same settings object.
        /// </summary>
        public ExportClassSettings AddClass(Guid guid)
        {
            var classObject = MasterGroup.Classes.AllClasses.Find(guid);
            if (classObject is null)
                return null;
            if (_classes.TryGetValue(classObject.Id, out var classSettings))
                return classSettings;
            classSettings = new ExportClassSettings(classObject);
            _classes.Add(classObject.Id, classSettings);
            return classSettings;
        }

        public void AddClasses(params Guid[] guids)
        {
            foreach (var guid in guids)
                AddClass(guid);
        }
        
        public void AddClasses(IEnumerable<Guid> guids)
        {
            if (guids is null) return;
            foreach (var guid in guids)
                AddClass(guid);
        }

        /// <summary>
        /// Accepts only a class object that AllClasses reports as contained, so a class from
        /// elsewhere returns null even when its Id matches a stored one.
        /// </summary>
        public ExportClassSettings Add(Classes.ClassObject classObject)
        {
            if (classObject is null || !MasterGroup.Classes.AllClasses.Contains(classObject))
                return null;
            if (_classes.TryGetValue(classObject.Id, out var classSettings))
                return classSettings;
            classSettings = new ExportClassSettings(classObject);
            _classes.Add(classObject.Id, classSettings);
            return classSettings;
        }

        public void Add(params Classes.ClassObject[] classObjects)
        {
            foreach (var classObject in classObjects)
                Add(classObject);
        }
        
        public void Add(IEnumerable<Classes.ClassObject> classObjects)
        {
            if (classObjects is null)
                return;
            foreach (var classObject in classObjects)
                Add(classObject);
        }

        /// <summary>
        /// Looks only at the local dictionary and does not resolve the id against MasterGroup.
        /// </summary>
        public bool TryGetClass(int id, out ExportClassSettings settings) => _classes.TryGetValue(id, out settings);

        /// <summary>
        /// The Guid is first mapped to an Id through AllClasses, so a Guid that no longer resolves
        /// yields false even if settings for that class were stored.
        /// </summary>
        public bool TryGetClass(Guid guid, out ExportClassSettings settings)
        {
            var classObject = MasterGroup.Classes.AllClasses.Find(guid);
            if (classObject is null)
            {
                settings = null;
                return false;
            }

            return _classes.TryGetValue(classObject.Id, out settings);
        }

        public bool TryGet(Classes.ClassObject classObject, out ExportClassSettings settings)
        {
            if (classObject is null)
            {
                settings = null;
                return false;
            }

            return _classes.TryGetValue(classObject.Id, out settings);
        }

        public bool ContainsClass(int id) => _classes.ContainsKey(id);

        public bool ContainsClass(Guid guid)
        {
            var classObject = MasterGroup.Classes.AllClasses.Find(guid);
            return classObject != null && _classes.ContainsKey(classObject.Id);
        }

        public bool Contains(Classes.ClassObject classObject) => classObject != null && _classes.ContainsKey(classObject.Id);

        public bool RemoveClass(int id) => _classes.Remove(id);

        /// <summary>
        /// Uses the same resolution as TryGetClass(Guid): an unresolved Guid removes nothing and
        /// returns false.
        /// </summary>
        public bool RemoveClass(Guid guid)
        {
            var classObject = MasterGroup.Classes.AllClasses.Find(guid);
            return classObject != null && _classes.Remove(classObject.Id);
        }

        public bool Remove(Classes.ClassObject classObject) => classObject != null && _classes.Remove(classObject.Id);

        /// <summary>
        /// True by default, which leaves Classes unset in ToServerSettings. The stored classes are
        /// still used to gather event handlers, whatever this flag says.
        /// </summary>
        public bool IncludeAllClasses { get; set; } = true;

        /// <summary>
        /// Dialog groups have no IncludeAll flag. ToServerSettings sends them whenever at least one
        /// has been added, and leaves the field out otherwise.
        /// </summary>
        private readonly Dictionary<int, ExportDialogGroupSettings> _dialogGroups = new Dictionary<int, ExportDialogGroupSettings>();

        public bool HasDialogGroups => _dialogGroups.Count > 0;
        
        /// <summary>
        /// Finds the first dialog in MasterGroup.Dialogs.AllDialogs that owns a group with this Id,
        /// then the group inside it. An id found in no dialog returns null, and an id already added
        /// returns its existing settings.
        /// </summary>
        public ExportDialogGroupSettings AddDialogGroup(int id)
        {
            var dialog = MasterGroup.Dialogs.AllDialogs.FirstOrDefault(d => d.Groups.Any(g => g.Id == id));
            if (dialog is null)
                return null;
            // The Any test above already matched, so this takes that dialog's first group with the
            // id.
            var group = dialog.Groups.FirstOrDefault(g => g.Id == id);
            if (group is null)
                return null;
            if (_dialogGroups.TryGetValue(id, out var dialogGroup))
                return dialogGroup;
            dialogGroup = new ExportDialogGroupSettings(group);
            _dialogGroups.Add(id, dialogGroup);
            return dialogGroup;
        }
        
        public void AddDialogGroups(params int[] ids)
        {
            foreach (var id in ids)
                AddDialogGroup(id);
        }
        
        public void AddDialogGroups(IEnumerable<int> ids)
        {
            if (ids is null) return;
            foreach (var id in ids)
                AddDialogGroup(id);
        }

        /// <summary>
        /// Keys the entry by the resolved group's Id, so Guid and id adds of one group share an
        /// entry.
        /// </summary>
        public ExportDialogGroupSettings AddDialogGroup(Guid guid)
        {
            var dialog = MasterGroup.Dialogs.AllDialogs.FirstOrDefault(d => d.Groups.Any(g => g.Guid == guid));
            if (dialog is null)
                return null;
            var group = dialog.Groups.FirstOrDefault(g => g.Guid == guid);
            if (group is null)
                return null;
            if (_dialogGroups.TryGetValue(group.Id, out var dialogGroup))
                return dialogGroup;
            dialogGroup = new ExportDialogGroupSettings(group);
            _dialogGroups.Add(group.Id, dialogGroup);
            return dialogGroup;
        }

        public void AddDialogGroups(params Guid[] guids)
        {
            foreach (var guid in guids)
                AddDialogGroup(guid);
        }
        
        public void AddDialogGroups(IEnumerable<Guid> guids)
        {
            if (guids is null) return;
            foreach (var guid in guids)
                AddDialogGroup(guid);
        }

        /// <summary>
        /// Unlike the id and Guid overloads, this one does not check that the group belongs to one
        /// of MasterGroup's dialogs; any non-null group is stored under its Id.
        /// </summary>
        public ExportDialogGroupSettings Add(DialogGroup dialogGroup)
        {
            if (dialogGroup is null)
                return null;
            if (_dialogGroups.TryGetValue(dialogGroup.Id, out var dialogGroupSettings))
                return dialogGroupSettings;
            dialogGroupSettings = new ExportDialogGroupSettings(dialogGroup);
            _dialogGroups.Add(dialogGroup.Id, dialogGroupSettings);
            return dialogGroupSettings;
        }
        
        public void Add(params DialogGroup[] dialogGroups)
        {
            foreach (var dialogGroup in dialogGroups)
                Add(dialogGroup);
        }
        
        public void Add(IEnumerable<DialogGroup> dialogGroups)
        {
            if (dialogGroups is null) return;
            foreach (var dialogGroup in dialogGroups)
                Add(dialogGroup);
        }

        /// <summary>
        /// Scans the key-value pairs one by one, which gives the same answer as ContainsKey.
        /// </summary>
        public bool ContainsDialogGroup(int id) => _dialogGroups.Any(dg => dg.Key == id);

        public bool ContainsDialogGroup(Guid guid)
        {
            // Flattens the groups of all dialogs and takes the first with the Guid. An unknown
            // Guid yields false.
            var group = MasterGroup.Dialogs.AllDialogs.SelectMany(d => d.Groups).FirstOrDefault(g => g.Guid == guid);
            return group != null && _dialogGroups.ContainsKey(group.Id);
        }

        public bool Contains(DialogGroup dialogGroup)
        {
            if (dialogGroup is null) return false;
            return _dialogGroups.ContainsKey(dialogGroup.Id);
        }

        public bool RemoveDialogGroup(int id) => _dialogGroups.Remove(id);

        public bool RemoveDialogGroup(Guid guid)
        {
            var group = MasterGroup.Dialogs.AllDialogs.SelectMany(d => d.Groups).FirstOrDefault(g => g.Guid == guid);
            return group != null && _dialogGroups.Remove(group.Id);
        }

        public bool Remove(DialogGroup dialogGroup) => dialogGroup != null && _dialogGroups.Remove(dialogGroup.Id);
        
        /// <summary>
        /// When this is false, or when any stored class has its own IncludeAllEventHandlers false,
        /// ToServerSettings sends an explicit set of handler ids instead of leaving EventHandlers
        /// unset.
        /// </summary>
        public bool IncludeAllEventHandlers { get; set; } = true;

        /// <summary>
        /// Holds only ids of handlers that have no class. Handlers bound to a class are chosen
        /// through that class's ExportClassSettings.
        /// </summary>
        private readonly HashSet<int> _eventHandlers = new HashSet<int>();

        public IReadOnlyCollection<int> HandlerEvents => _eventHandlers;

        public bool HasEventHandlers => _eventHandlers.Count > 0;

        /// <summary>
        /// Succeeds only when MasterGroup.EventHandlers has a handler with this Id whose Class is
        /// null. A class-bound or unknown id returns false and is not stored. Because of the
        /// &amp;&amp; order, the set is touched only after this check passes.
        /// </summary>
        public bool AddEventHandler(int id) => 
            MasterGroup.EventHandlers
                .Any(d => d.Id == id && d.Class is null) && 
            _eventHandlers.Add(id);

        public void AddEventHandlers(params int[] ids)
        {
            foreach (var id in ids)
                AddEventHandler(id);
        }

        public void AddEventHandlers(IEnumerable<int> ids)
        {
            if (ids is null) return;
            foreach (var id in ids)
                AddEventHandler(id);
        }

        /// <summary>
        /// Applies the same rule as AddEventHandler(int), checked through the handler's Id. The
        /// instance passed need not be the one in MasterGroup.EventHandlers; only its Id must match
        /// a class-less handler.
        /// </summary>
        public bool Add(ParameterGroupEventHandler handler) => 
            handler != null &&
            MasterGroup.EventHandlers
                .Any(d => d.Id == handler.Id && d.Class is null) && 
            _eventHandlers.Add(handler.Id);

        public void Add(params ParameterGroupEventHandler[] handlers)
        {
            foreach (var handler in handlers)
                Add(handler);
        }

        public void Add(IEnumerable<ParameterGroupEventHandler> handlers)
        {
            if (handlers is null) return;
            foreach (var handler in handlers)
                Add(handler);
        }

        public bool ContainsEventHandler(int id) => _eventHandlers.Contains(id);

        public bool Contains(ParameterGroupEventHandler handler) => handler != null && _eventHandlers.Contains(handler.Id);

        public bool RemoveEventHandler(int id) => _eventHandlers.Remove(id);

        public bool Remove(ParameterGroupEventHandler handler) => handler != null && _eventHandlers.Remove(handler.Id);

        /// <summary>
        /// True by default, which leaves Events unset in ToServerSettings.
        /// </summary>
        public bool IncludeAllEvents { get; set; } = true;

        private readonly HashSet<int> _events = new HashSet<int>();
        
        public IReadOnlyCollection<int> Events => _events;

        public bool HasEvents => _events.Count > 0;

        /// <summary>
        /// Only UserEvent entries of MasterGroup.Events can be added. Other kinds of event and
        /// unknown ids return false.
        /// </summary>
        public bool AddEvent(int id) => MasterGroup.Events.OfType<UserEvent>().Any(d => d.Id == id) && _events.Add(id);
        
        public void AddEvents(params int[] ids)
        {
            foreach (var id in ids)
                AddEvent(id);
        }
        
        public void AddEvents(IEnumerable<int> ids)
        {
            if (ids is null) return;
            foreach (var id in ids)
                AddEvent(id);
        }

        /// <summary>
        /// Resolves the Guid to a UserEvent and stores its Id, so Guid and id adds of one event
        /// produce one entry.
        /// </summary>
        public bool AddEvent(Guid guid)
        {
            var userEvent = MasterGroup.Events.OfType<UserEvent>().FirstOrDefault(d => d.Guid == guid);
            if (userEvent is null)
                return false;
            return _events.Add(userEvent.Id);
        }

        public void AddEvents(params Guid[] guids)
        {
            foreach (var guid in guids)
                AddEvent(guid);
        }
        
        public void AddEvents(IEnumerable<Guid> guids)
        {
            if (guids is null) return;
            foreach (var guid in guids)
                AddEvent(guid);
        }

        /// <summary>
        /// Validates by Id, so the instance need not be the one held by MasterGroup.Events.
        /// </summary>
        public bool Add(UserEvent userEvent) =>
            userEvent != null &&
            MasterGroup.Events.OfType<UserEvent>().Any(d => d.Id == userEvent.Id) &&
            _events.Add(userEvent.Id);

        public void Add(params UserEvent[] userEvents)
        {
            foreach (var userEvent in userEvents)
                Add(userEvent);
        }

        public void Add(IEnumerable<UserEvent> userEvents)
        {
            if (userEvents is null) return;
            foreach (var userEvent in userEvents)
                Add(userEvent);
        }

        public bool ContainsEvent(int id) => _events.Contains(id);

        public bool ContainsEvent(Guid guid)
        {
            var userEvent = MasterGroup.Events.OfType<UserEvent>().FirstOrDefault(d => d.Guid == guid);
            return userEvent != null && _events.Contains(userEvent.Id);
        }

        public bool Contains(UserEvent userEvent) => userEvent != null && _events.Contains(userEvent.Id);

        public bool RemoveEvent(int id) => _events.Remove(id);

        public bool RemoveEvent(Guid guid)
        {
            var userEvent = MasterGroup.Events.OfType<UserEvent>().FirstOrDefault(d => d.Guid == guid);
            return userEvent != null && _events.Remove(userEvent.Id);
        }

        public bool Remove(UserEvent userEvent) => userEvent != null && _events.Remove(userEvent.Id);

        /// <summary>
        /// True by default, which leaves Links unset in ToServerSettings.
        /// </summary>
        public bool IncludeAllLinks { get; set; } = true;

        private readonly Dictionary<int, ExportLinkSettings> _links = new Dictionary<int, ExportLinkSettings>();

        public IReadOnlyCollection<ExportLinkSettings> Links => _links.Values;

        public bool HasLinks => _links.Count > 0;

        /// <summary>
        /// Looks the id up among MasterGroup's relations first, then among its HierarchyGroup's
        /// relations. Without a HierarchyGroup the ?. makes the second lookup null. Unknown ids
        /// return null; known ones return the existing or a new ExportLinkSettings.
        /// </summary>
        public ExportLinkSettings AddLink(int id)
        {
            var linkGroup = MasterGroup.GetRelations().Find(id) ?? MasterGroup.HierarchyGroup?.GetRelations().Find(id);
            if (linkGroup is null)
                return null;
            if (_links.TryGetValue(id, out var linkSettings))
                return linkSettings;
            linkSettings = new ExportLinkSettings(linkGroup);
            _links.Add(id, linkSettings);
            return linkSettings;
        }
        
        public void AddLinks(params int[] ids)
        {
            foreach (var id in ids)
                AddLink(id);
        }
        
        public void AddLinks(IEnumerable<int> ids)
        {
            if (ids is null) return;
            foreach (var id in ids)
                AddLink(id);
        }

        public ExportLinkSettings AddLink(Guid guid)
        {
            var linkGroup = MasterGroup.GetRelations().Find(guid) ?? MasterGroup.HierarchyGroup?.GetRelations().Find(guid);
            if (linkGroup is null)
                return null;
            if (_links.TryGetValue(linkGroup.Id, out var linkSettings))
                return linkSettings;
            linkSettings = new ExportLinkSettings(linkGroup);
            _links.Add(linkGroup.Id, linkSettings);
            return linkSettings;
        }

        public void AddLinks(params Guid[] guids)
        {
            foreach (var guid in guids)
                AddLink(guid);
        }
        
        public void AddLinks(IEnumerable<Guid> guids)
        {
            if (guids is null) return;
            foreach (var guid in guids)
                AddLink(guid);
        }

        /// <summary>
        /// Accepts a link group found in either relation list; a group that is in neither returns
        /// null.
        /// </summary>
        public ExportLinkSettings Add(ParameterGroup linkGroup)
        {
            if (!MasterGroup.GetRelations().Contains(linkGroup) &&
                !(MasterGroup.HierarchyGroup?.GetRelations().Contains(linkGroup) ?? false))
                return null;
            if (_links.TryGetValue(linkGroup.Id, out var linkSettings))
                return linkSettings;
            linkSettings = new ExportLinkSettings(linkGroup);
            _links.Add(linkGroup.Id, linkSettings);
            return linkSettings;
        }
        
        public void Add(params ParameterGroup[] linkGroups)
        {
            foreach (var linkGroup in linkGroups)
                Add(linkGroup);
        }
        
        public void Add(IEnumerable<ParameterGroup> linkGroups)
        {
            if (linkGroups is null) return;
            foreach (var linkGroup in linkGroups)
                Add(linkGroup);
        }

        public bool TryGetLink(int id, out ExportLinkSettings settings) => _links.TryGetValue(id, out settings);

        /// <summary>
        /// Resolves the Guid through the same two relation lists as AddLink(Guid), then reads the
        /// local dictionary by the found Id.
        /// </summary>
        public bool TryGetLink(Guid guid, out ExportLinkSettings settings)
        {
            var linkGroup = MasterGroup.GetRelations().Find(guid) ?? MasterGroup.HierarchyGroup?.GetRelations().Find(guid);
            if (linkGroup is null)
            {
                settings = null;
                return false;
            }

            return _links.TryGetValue(linkGroup.Id, out settings);
        }

        public bool TryGet(ParameterGroup linkGroup, out ExportLinkSettings settings)
        {
            if (linkGroup is null)
            {
                settings = null;
                return false;
            }

            return _links.TryGetValue(linkGroup.Id, out settings);
        }

        public bool ContainsLink(int id) => _links.ContainsKey(id);

        public bool ContainsLink(Guid guid)
        {
            var linkGroup = MasterGroup.GetRelations().Find(guid) ?? MasterGroup.HierarchyGroup?.GetRelations().Find(guid);
            return linkGroup != null && _links.ContainsKey(linkGroup.Id);
        }

        public bool Contains(ParameterGroup linkGroup) => linkGroup != null && _links.ContainsKey(linkGroup.Id);

        public bool RemoveLink(int id) => _links.Remove(id);
        
        public bool RemoveLink(Guid guid)
        {
            var linkGroup = MasterGroup.GetRelations().Find(guid) ?? MasterGroup.HierarchyGroup?.GetRelations().Find(guid);
            return linkGroup != null && _links.Remove(linkGroup.Id);
        }

        public bool Remove(ParameterGroup linkGroup) => linkGroup != null && _links.Remove(linkGroup.Id);

        /// <summary>
        /// True by default, which leaves ObjectLists unset in ToServerSettings.
        /// </summary>
        public bool IncludeAllObjectLists { get; set; } = true;

        /// <summary>
        /// Each entry is a nested ExportReferenceSettings whose MasterGroup is the one-to-many
        /// table. Its own Add methods therefore validate against that table, and ToServerSettings
        /// calls it recursively.
        /// </summary>
        private readonly Dictionary<int, ExportReferenceSettings> _objectLists = new Dictionary<int, ExportReferenceSettings>();
        
        /// <summary>
        /// Only the ids are exposed. The nested settings objects are reached through the return
        /// value of AddObjectList.
        /// </summary>
        public IReadOnlyCollection<int> ObjectLists => _objectLists.Keys;

        public bool HasObjectLists => _objectLists.Count > 0;

        /// <summary>
        /// Searches only MasterGroup's own relations, not the HierarchyGroup's, and requires
        /// IsTableOneToMany; any other relation returns null. Repeated calls return the same nested
        /// object, so choices made in it are kept.
        /// </summary>
        public ExportReferenceSettings AddObjectList(int id)
        {
            var objectList = MasterGroup.GetRelations().Find(id);
            if (objectList is null || !objectList.IsTableOneToMany)
                return null;
            // The assignment inside the Add call captures the new nested settings, so the single
            // return below serves both the found and the created case.
            if (!_objectLists.TryGetValue(objectList.Id, out var objectListSettings))
                _objectLists.Add(objectList.Id, objectListSettings = new ExportReferenceSettings(objectList));
            return objectListSettings;
        }

        public ExportReferenceSettings AddObjectList(Guid guid)
        {
            var objectList = MasterGroup.GetRelations().Find(guid);
            if (objectList is null || !objectList.IsTableOneToMany)
                return null;
            if (!_objectLists.TryGetValue(objectList.Id, out var objectListSettings))
                _objectLists.Add(objectList.Id, objectListSettings = new ExportReferenceSettings(objectList));
            return objectListSettings;
        }

        public ExportReferenceSettings AddObjectList(ParameterGroup objectList)
        {
            // A relation that MasterGroup.GetRelations() does not contain returns null before
            // IsTableOneToMany is read.
            if (!MasterGroup.GetRelations().Contains(objectList) || !objectList.IsTableOneToMany)
                return null;
            if (!_objectLists.TryGetValue(objectList.Id, out var objectListSettings))
                _objectLists.Add(objectList.Id, objectListSettings = new ExportReferenceSettings(objectList));
            return objectListSettings;
        }

        public bool ContainsObjectList(int id) => _objectLists.ContainsKey(id);

        public bool ContainsObjectList(Guid guid)
        {
            var objectList = MasterGroup.GetRelations().Find(guid);
            return objectList != null && _objectLists.ContainsKey(objectList.Id);
        }

        public bool ContainsObjectList(ParameterGroup objectList) => objectList != null && _objectLists.ContainsKey(objectList.Id);

        public bool RemoveObjectList(int id) => _objectLists.Remove(id);

        public bool RemoveObjectList(Guid guid)
        {
            var objectList = MasterGroup.GetRelations().Find(guid);
            return objectList != null && _objectLists.Remove(objectList.Id);
        }

        public bool RemoveObjectList(ParameterGroup objectList) => objectList != null && _objectLists.Remove(objectList.Id);

        /// <summary>
        /// True by default, which leaves ParameterGroups unset in ToServerSettings.
        /// </summary>
        public bool IncludeAllParameterGroups { get; set; } = true;

        private readonly Dictionary<int, ExportParameterGroupSettings> _parameterGroups = new Dictionary<int, ExportParameterGroupSettings>();

        public IReadOnlyCollection<ExportParameterGroupSettings> ParameterGroups => _parameterGroups.Values;

        public bool HasParameterGroups => _parameterGroups.Count > 0;

        public ExportParameterGroupSettings AddParameterGroup(int id)
        {
            // Searches MasterGroup's one-to-one tables, then the HierarchyGroup's. A missing
            // HierarchyGroup turns the second lookup into null.
            var parameterGroup = MasterGroup.OneToOneTables.Find(id) ?? MasterGroup.HierarchyGroup?.OneToOneTables.Find(id);
            if (parameterGroup is null)
                return null;
            if (_parameterGroups.TryGetValue(id, out var parameterGroupSettings))
                return parameterGroupSettings;
            parameterGroupSettings = new ExportParameterGroupSettings(parameterGroup);
            _parameterGroups.Add(id, parameterGroupSettings);
            return parameterGroupSettings;
        }
        
        public void AddParameterGroups(params int[] ids)
        {
            foreach (var id in ids)
                AddParameterGroup(id);
        }
        
        public void AddParameterGroups(IEnumerable<int> ids)
        {
            if (ids is null) return;
            foreach (var id in ids)
                AddParameterGroup(id);
        }

        public ExportParameterGroupSettings AddParameterGroup(Guid guid)
        {
            var parameterGroup = MasterGroup.OneToOneTables.Find(guid) ?? MasterGroup.HierarchyGroup?.OneToOneTables.Find(guid);
            if (parameterGroup is null)
                return null;
            if (_parameterGroups.TryGetValue(parameterGroup.Id, out var parameterGroupSettings))
                return parameterGroupSettings;
            parameterGroupSettings = new ExportParameterGroupSettings(parameterGroup);
            _parameterGroups.Add(parameterGroup.Id, parameterGroupSettings);
            return parameterGroupSettings;
        }

        public void AddParameterGroups(params Guid[] guids)
        {
            foreach (var guid in guids)
                AddParameterGroup(guid);
        }
        
        public void AddParameterGroups(IEnumerable<Guid> guids)
        {
            if (guids is null) return;
            foreach (var guid in guids)
                AddParameterGroup(guid);
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the condition reads: null, or contained in neither
        /// the master's nor the hierarchy's one-to-one tables.
        /// </summary>
        public ExportParameterGroupSettings AddParameterGroup(ParameterGroup parameterGroup)
        {
            if (parameterGroup is null ||
                !MasterGroup.OneToOneTables.Contains(parameterGroup) && 
                !(MasterGroup.HierarchyGroup?.OneToOneTables.Contains(parameterGroup) ?? false))
                return null;
            if (_parameterGroups.TryGetValue(parameterGroup.Id, out var parameterGroupSettings))
                return parameterGroupSettings;
            parameterGroupSettings = new ExportParameterGroupSettings(parameterGroup);
            _parameterGroups.Add(parameterGroup.Id, parameterGroupSettings);
            return parameterGroupSettings;
        }
        
        public void AddParameterGroups(params ParameterGroup[] parameterGroups)
        {
            foreach (var parameterGroup in parameterGroups)
                AddParameterGroup(parameterGroup);
        }
        
        public void AddParameterGroups(IEnumerable<ParameterGroup> parameterGroups)
        {
            if (parameterGroups is null) return;
            foreach (var parameterGroup in parameterGroups)
                AddParameterGroup(parameterGroup);
        }

        public bool TryGetParameterGroup(int id, out ExportParameterGroupSettings settings) => _parameterGroups.TryGetValue(id, out settings);

        public bool TryGetParameterGroup(Guid guid, out ExportParameterGroupSettings settings)
        {
            var parameterGroup = MasterGroup.OneToOneTables.Find(guid) ?? MasterGroup.HierarchyGroup?.OneToOneTables.Find(guid);
            if (parameterGroup is null)
            {
                settings = null;
                return false;
            }

            return _parameterGroups.TryGetValue(parameterGroup.Id, out settings);
        }

        public bool TryGet(ParameterGroup parameterGroup, out ExportParameterGroupSettings settings)
        {
            if (parameterGroup is null)
            {
                settings = null;
                return false;
            }

            return _parameterGroups.TryGetValue(parameterGroup.Id, out settings);
        }

        public bool ContainsParameterGroup(int id) => _parameterGroups.ContainsKey(id);

        public bool ContainsParameterGroup(Guid guid)
        {
            var parameterGroup = MasterGroup.OneToOneTables.Find(guid) ?? MasterGroup.HierarchyGroup?.OneToOneTables.Find(guid);
            return parameterGroup != null && _parameterGroups.ContainsKey(parameterGroup.Id);
        }

        public bool ContainsParameterGroup(ParameterGroup parameterGroup) => parameterGroup != null && _parameterGroups.ContainsKey(parameterGroup.Id);

        public bool RemoveParameterGroup(int id) => _parameterGroups.Remove(id);

        public bool RemoveParameterGroup(Guid guid)
        {
            var parameterGroup = MasterGroup.OneToOneTables.Find(guid) ?? MasterGroup.HierarchyGroup?.OneToOneTables.Find(guid);
            return parameterGroup != null && _parameterGroups.Remove(parameterGroup.Id);
        }

        public bool RemoveParameterGroup(ParameterGroup parameterGroup) => parameterGroup != null && _parameterGroups.Remove(parameterGroup.Id);

        /// <summary>
        /// True by default, which leaves Parameters unset in ToServerSettings.
        /// </summary>
        public bool IncludeAllParameters { get; set; } = true;

        private readonly Dictionary<int, ExportParameterSettings> _parameters = new Dictionary<int, ExportParameterSettings>();

        public IReadOnlyCollection<ExportParameterSettings> Parameters => _parameters.Values;

        public bool HasParameters => _parameters.Count > 0;

        /// <summary>
        /// Looks in MasterGroup.OneToOneParameters and then in HierarchyGroup.Parameters. System
        /// parameters are refused like unknown ids, so neither ever enters the dictionary.
        /// </summary>
        public ExportParameterSettings AddParameter(int id)
        {
            var parameter = MasterGroup.OneToOneParameters.Find(id) ?? MasterGroup.HierarchyGroup?.Parameters.Find(id);
            if (parameter is null || parameter.IsSystem)
                return null;
            if (_parameters.TryGetValue(id, out var parameterSettings))
                return parameterSettings;
            parameterSettings = new ExportParameterSettings(parameter);
            _parameters.Add(id, parameterSettings);
            return parameterSettings;
        }
        
        public void AddParameters(params int[] ids)
        {
            foreach (var id in ids)
                AddParameter(id);
        }
        
        public void AddParameters(IEnumerable<int> ids)
        {
            if (ids is null) return;
            foreach (var id in ids)
                AddParameter(id);
        }

        public ExportParameterSettings AddParameter(Guid guid)
        {
            var parameter = MasterGroup.OneToOneParameters.Find(guid) ?? MasterGroup.HierarchyGroup?.Parameters.Find(guid);
            if (parameter is null || parameter.IsSystem)
                return null;
            if (_parameters.TryGetValue(parameter.Id, out var parameterSettings))
                return parameterSettings;
            parameterSettings = new ExportParameterSettings(parameter);
            _parameters.Add(parameter.Id, parameterSettings);
            return parameterSettings;
        }

        public void AddParameters(params Guid[] guids)
        {
            foreach (var guid in guids)
                AddParameter(guid);
        }
        
        public void AddParameters(IEnumerable<Guid> guids)
        {
            if (guids is null) return;
            foreach (var guid in guids)
                AddParameter(guid);
        }

        public ExportParameterSettings Add(ParameterInfo parameter)
        {
            // By operator precedence this reads: null, or a system parameter, or contained in
            // neither parameter list.
            if (parameter is null || parameter.IsSystem || 
                !MasterGroup.OneToOneParameters.Contains(parameter) && 
                !(MasterGroup.HierarchyGroup?.Parameters.Contains(parameter) ?? false))
                return null;
            if (_parameters.TryGetValue(parameter.Id, out var parameterSettings))
                return parameterSettings;
            parameterSettings = new ExportParameterSettings(parameter);
            _parameters.Add(parameter.Id, parameterSettings);
            return parameterSettings;
        }
        
        public void Add(params ParameterInfo[] parameters)
        {
            foreach (var parameter in parameters)
                Add(parameter);
        }
        
        public void Add(IEnumerable<ParameterInfo> parameters)
        {
            if (parameters is null) return;
            foreach (var parameter in parameters)
                Add(parameter);
        }

        public bool TryGetParameter(int id, out ExportParameterSettings settings) => _parameters.TryGetValue(id, out settings);

        /// <summary>
        /// The Guid and object overloads of TryGet, Contains and Remove skip the IsSystem test. A
        /// system parameter would find nothing anyway, because none is ever stored.
        /// </summary>
        public bool TryGetParameter(Guid guid, out ExportParameterSettings settings)
        {
            var parameter = MasterGroup.OneToOneParameters.Find(guid) ?? MasterGroup.HierarchyGroup?.Parameters.Find(guid);
            if (parameter is null)
            {
                settings = null;
                return false;
            }

            return _parameters.TryGetValue(parameter.Id, out settings);
        }

        public bool TryGet(ParameterInfo parameter, out ExportParameterSettings settings)
        {
            if (parameter is null)
            {
                settings = null;
                return false;
            }

            return _parameters.TryGetValue(parameter.Id, out settings);
        }

        public bool ContainsParameter(int id) => _parameters.ContainsKey(id);

        public bool ContainsParameter(Guid guid)
        {
            var parameter = MasterGroup.OneToOneParameters.Find(guid) ?? MasterGroup.HierarchyGroup?.Parameters.Find(guid);
            return parameter != null && _parameters.ContainsKey(parameter.Id);
        }

        public bool Contains(ParameterInfo parameter) => parameter != null && _parameters.ContainsKey(parameter.Id);

        public bool RemoveParameter(int id) => _parameters.Remove(id);

        public bool RemoveParameter(Guid guid)
        {
            var parameter = MasterGroup.OneToOneParameters.Find(guid) ?? MasterGroup.HierarchyGroup?.Parameters.Find(guid);
            return parameter != null && _parameters.Remove(parameter.Id);
        }

        public bool Remove(ParameterInfo parameter) => parameter != null && _parameters.Remove(parameter.Id);

        /// <summary>
        /// True by default, which leaves Properties unset in ToServerSettings.
        /// </summary>
        public bool IncludeAllProperties { get; set; } = true;

        /// <summary>
        /// Property values chosen for export. AddProperty admits only the values allowed for the
        /// master group's kind.
        /// </summary>
        private readonly HashSet<ParameterGroupProperties> _properties = new HashSet<ParameterGroupProperties>();
        
        public IReadOnlyCollection<ParameterGroupProperties> Properties => _properties;

        /// <summary>
        /// For a reference group the value must be listed in ExportProperties.Reference, and for a
        /// one-to-many table in ExportProperties.TableOneToMany. It returns false otherwise, or
        /// when the value is already present.
        /// </summary>
        public bool AddProperty(ParameterGroupProperties property)
        {
            // IsReference is tested first, so a group that reports both kinds is checked against
            // the Reference list only.
            if (MasterGroup.IsReference)
            {
                if (!ExportProperties.Reference.Contains(property))
                    return false;
            }
            else if (MasterGroup.IsTableOneToMany)
            {
                if (!ExportProperties.TableOneToMany.Contains(property))
                    return false;
            }
            else
            {
                // A master group that is neither a reference nor a one-to-many table accepts no
                // properties at all.
                return false;
            }

            return _properties.Add(property);
        }
        
        public void AddProperties(params ParameterGroupProperties[] properties)
        {
            foreach (var property in properties)
                AddProperty(property);
        }
        
        public void AddProperties(IEnumerable<ParameterGroupProperties> properties)
        {
            if (properties is null) return;
            foreach (var property in properties)
                AddProperty(property);
        }

        public bool ContainsProperty(ParameterGroupProperties property) => _properties.Contains(property);

        public bool RemoveProperty(ParameterGroupProperties property) => _properties.Remove(property);

        /// <summary>
        /// True by default, which leaves Prototypes unset in ToServerSettings.
        /// </summary>
        public bool IncludeAllPrototypes { get; set; } = true;

        /// <summary>
        /// Prototype ids are stored unchecked; nothing here verifies them against MasterGroup.
        /// </summary>
        private readonly HashSet<int> _prototypes = new HashSet<int>();

        public IReadOnlyCollection<int> Prototypes => _prototypes;

        public bool HasPrototypes => _prototypes.Count > 0;

        public bool AddPrototype(int prototypeId) => _prototypes.Add(prototypeId);

        /// <summary>
        /// Stores only the Id of the reference object; null returns false.
        /// </summary>
        public bool AddPrototype(ReferenceObject prototype)
        {
            if (prototype is null)
                return false;
            return _prototypes.Add(prototype.Id);
        }
        
        public void AddPrototypes(params int[] prototypeIds)
        {
            foreach (var id in prototypeIds)
                AddPrototype(id);
        }
        
        public void AddPrototypes(IEnumerable<int> prototypeIds)
        {
            if (prototypeIds is null) return;
            foreach (var id in prototypeIds)
                AddPrototype(id);
        }
        
        public void AddPrototypes(IEnumerable<ReferenceObject> prototypes)
        {
            if (prototypes is null) return;
            foreach (var prototype in prototypes)
                AddPrototype(prototype);
        }

        public bool ContainsPrototype(int prototypeId) => _prototypes.Contains(prototypeId);

        public bool RemovePrototype(int prototypeId) => _prototypes.Remove(prototypeId);

        /// <summary>
        /// True by default, which leaves SignatureTypes unset in ToServerSettings.
        /// </summary>
        public bool IncludeAllSignatureTypes { get; set; } = true;

        private readonly HashSet<Guid> _signatureTypes = new HashSet<Guid>();

        public IReadOnlyCollection<Guid> SignatureTypes => _signatureTypes;

        public bool HasSignatureTypes => _signatureTypes.Count > 0;

        /// <summary>
        /// Only a Guid present among MasterGroup.SignatureTypes is accepted; unknown and duplicate
        /// Guids return false.
        /// </summary>
        public bool AddSignatureType(Guid signatureTypeGuid) =>
            MasterGroup.SignatureTypes.Exists(st => st.Guid == signatureTypeGuid) &&
            _signatureTypes.Add(signatureTypeGuid);
        
        public void AddSignatureTypes(params Guid[] signatureTypeGuids)
        {
            foreach (var guid in signatureTypeGuids)
                AddSignatureType(guid);
        }
        
        public void AddSignatureTypes(IEnumerable<Guid> signatureTypeGuids)
        {
            if (signatureTypeGuids is null) return;
            foreach (var guid in signatureTypeGuids)
                AddSignatureType(guid);
        }

        public bool ContainsSignatureType(Guid signatureTypeGuid) => _signatureTypes.Contains(signatureTypeGuid);

        public bool RemoveSignatureType(Guid signatureTypeGuid) => _signatureTypes.Remove(signatureTypeGuid);

        /// <summary>
        /// True by default, which leaves Views unset in ToServerSettings.
        /// </summary>
        public bool IncludeAllViews { get; set; } = true;

        private readonly HashSet<Guid> _views = new HashSet<Guid>();
        
        public IReadOnlyCollection<Guid> Views => _views;

        public bool HasViews => _views.Count > 0;

        /// <summary>
        /// The first validation triggers the synchronous view load, which queries
        /// MasterGroup.Connection.SettingsManager; later calls use the cache.
        /// </summary>
        public bool AddView(Guid viewGuid) => GetAllViewsCore().ContainsKey(viewGuid) && _views.Add(viewGuid);
        
        public void AddViews(params Guid[] viewGuids)
        {
            foreach (var guid in viewGuids)
                AddView(guid);
        }
        
        public void AddViews(IEnumerable<Guid> viewGuids)
        {
            if (viewGuids is null) return;
            foreach (var guid in viewGuids)
                AddView(guid);
        }

        public bool ContainsView(Guid viewGuid) => _views.Contains(viewGuid);

        public bool RemoveView(Guid viewGuid) => _views.Remove(viewGuid);
        
        /// <summary>
        /// Cache of all views of MasterGroup, keyed by view Id. Whichever of GetAllViewsCore or
        /// GetAllViewsCoreAsync runs first fills it, and nothing here refreshes it afterwards.
        /// </summary>
        private Dictionary<Guid, RawSettingsView> _allViews;

        /// <summary>
        /// Returns the values of the cached dictionary, loading it synchronously if needed.
        /// </summary>
        public IReadOnlyCollection<RawSettingsView> GetAllViews() => GetAllViewsCore().Values;
        
        /// <summary>
        /// Awaits without resuming on the captured context. After the first load it completes
        /// without calling the settings manager.
        /// </summary>
        public async ValueTask<IReadOnlyCollection<RawSettingsView>> GetAllViewsAsync(
            CancellationToken token = default) => 
            (await GetAllViewsCoreAsync(token).ConfigureAwait(false)).Values;

        /// <summary>
        /// ??= evaluates the right side only while the cache is null. ToDictionary throws
        /// ArgumentException if two views share an Id.
        /// </summary>
        private Dictionary<Guid, RawSettingsView> GetAllViewsCore() => _allViews ??=
            MasterGroup
                .Connection
                .SettingsManager
                .GetAllViews(MasterGroup)
                .ToDictionary(v => v.Id);

        /// <summary>
        /// The await sits inside the right side of ??=, so it runs only while _allViews is null.
        /// </summary>
        private async ValueTask<Dictionary<Guid, RawSettingsView>> GetAllViewsCoreAsync(
            CancellationToken token) => _allViews ??=
            (await MasterGroup
                .Connection
                .SettingsManager
                .GetAllViewsAsync(MasterGroup, token)
                .ConfigureAwait(false))
            .ToDictionary(v => v.Id);

        /// <summary>
        /// Private, so every instance is tied to a non-null master group; a null group throws
        /// ArgumentNullException.
        /// </summary>
        private ExportReferenceSettings(ParameterGroup masterGroup) =>
            MasterGroup = masterGroup ?? throw new ArgumentNullException(nameof(masterGroup));

        /// <summary>
        /// Fixed for the lifetime of the instance, and every lookup above resolves against it.
        /// </summary>
        public ParameterGroup MasterGroup { get; }

        /// <summary>
        /// Сoздаёт объект для настройки экспорта данных из справочника.
        /// </summary>
        /// <param name="referenceInfo">Cправочник.</param>
        /// <exception cref="InvalidOperationException">Справочник неактивен.</exception>
        /// <returns>Объект для настройки экспорта данных из справочника.</returns>
        public static ExportReferenceSettings Create(ReferenceInfo referenceInfo)
        {
            if (referenceInfo is null)
                throw new ArgumentNullException(nameof(referenceInfo));
            // Any status other than Normal is refused, with the reference's name formatted into
            // the message.
            if (referenceInfo.ActivityStatus != GroupActivityStatus.Normal)
                throw new InvalidOperationException(string.Format(Messages.OpenInnactiveReferenceError, referenceInfo.Name));
            // The master group is the reference's Description. Unlike Create(ParameterGroup), this
            // overload makes no IsReference check.
            return new ExportReferenceSettings(referenceInfo.Description);
        }
        
        /// <summary>
        /// Сoздаёт объект для настройки экспорта данных из справочника.
        /// </summary>
        /// <param name="referenceInfo">Cправочник.</param>
        /// <param name="token">Токен отмены.</param>
        /// <exception cref="InvalidOperationException">Справочник неактивен.</exception>
        /// <returns>Объект для настройки экспорта данных из справочника.</returns>
        public static async ValueTask<ExportReferenceSettings> CreateAsync(ReferenceInfo referenceInfo, CancellationToken token = default)
        {
            if (referenceInfo is null)
                throw new ArgumentNullException(nameof(referenceInfo));
            if (referenceInfo.ActivityStatus != GroupActivityStatus.Normal)
                throw new InvalidOperationException(string.Format(Messages.OpenInnactiveReferenceError, referenceInfo.Name));
            // Both checks above run before the await, then the description is fetched
            // asynchronously with the token.
            return new ExportReferenceSettings(await referenceInfo.GetDescriptionAsync(token).ConfigureAwait(false));
        }

        /// <summary>
        /// Создает объект для настройки экспорта данных из справочника.
        /// </summary>
        /// <param name="referenceGroup">Параметрическая группа, являющаяся справочником.</param>
        /// <exception cref="ArgumentNullException"><paramref name="referenceGroup"/> является <c>null</c> (<c>Nothing</c>).</exception>
        /// <exception cref="ArgumentException"><paramref name="referenceGroup"/> не является справочником.</exception>
        /// <exception cref="InvalidOperationException">Справочник неактивен.</exception>
        /// <returns>Объект для настройки экспорта данных из справочника.</returns>
        public static ExportReferenceSettings Create(ParameterGroup referenceGroup)
        {
            if (referenceGroup is null)
                throw new ArgumentNullException(nameof(referenceGroup));
            // A group that is not a reference is refused with ArgumentException, so this overload
            // never wraps a non-reference group; nested one-to-many tables are wrapped by
            // AddObjectList instead.
            if (!referenceGroup.IsReference)
                throw new ArgumentException(string.Format(Messages.ParameterGroupIsNotReference, referenceGroup), nameof(referenceGroup));
            // The kind check runs first, so an inactive group that is not a reference gets
            // ArgumentException rather than InvalidOperationException.
            if (referenceGroup.ActivityStatus != GroupActivityStatus.Normal)
                throw new InvalidOperationException(string.Format(Messages.OpenInnactiveReferenceError, referenceGroup.Name));
            return new ExportReferenceSettings(referenceGroup);
        }

        /// <summary>
        /// Shows the master group's name.
        /// </summary>
        public override string ToString() => MasterGroup.Name;

        /// <summary>
        /// Builds the export descriptor for MasterGroup.Id one section at a time. A section whose
        /// IncludeAll flag is true is left unset; a false flag sends the chosen items, even when
        /// none were chosen. Example: IncludeAllClasses false with classes 5 and 7 added sends a
        /// two-element Classes array, while leaving it true sends no Classes at all although 5 and
        /// 7 are stored.
        /// </summary>
        internal ExportDataReferenceSettings ToServerSettings()
        {
            var settings = new ExportDataReferenceSettings(MasterGroup.Id);
            if (!IncludeAllProperties)
            {
                // The array is sized to the set's count and filled in the set's enumeration order.
                // Each value is cast to the data-layer ParameterGroupProperties type.
                settings.Properties = new SelroLia.DOCs.Data.ParameterGroupProperties[_properties.Count];
                var i = 0;
                foreach (var property in _properties)
                    settings.Properties[i++] = (SelroLia.DOCs.Data.ParameterGroupProperties)property;
            }
            if (!IncludeAllClasses)
            {
                // Each entry is converted by its own ToServerSettings, so per-class choices travel
                // with it.
                settings.Classes = new SelroLia.DOCs.Data.ExportClassSettings[_classes.Count];
                var i = 0;
                foreach (var classSettings in _classes.Values)
                    settings.Classes[i++] = classSettings.ToServerSettings();
            }
            if (!IncludeAllParameters)
            {
                settings.Parameters = new SelroLia.DOCs.Data.ExportParameterSettings[_parameters.Count];
                var i = 0;
                foreach (var parameterSettings in _parameters.Values)
                    settings.Parameters[i++] = parameterSettings.ToServerSettings();
            }
            if (!IncludeAllParameterGroups)
            {
                settings.ParameterGroups = new SelroLia.DOCs.Data.ExportParameterGroupSettings[_parameterGroups.Count];
                var i = 0;
                foreach (var parameterGroupSettings in _parameterGroups.Values)
                    settings.ParameterGroups[i++] = parameterGroupSettings.ToServerSettings();
            }
            if (!IncludeAllLinks)
            {
                settings.Links = new SelroLia.DOCs.Data.ExportLinkSettings[_links.Count];
                var i = 0;
                foreach (var linkSettings in _links.Values)
                    settings.Links[i++] = linkSettings.ToServerSettings();
            }
            if (!IncludeAllObjectLists)
            {
                // Recursion: each nested object-list settings object produces its own
                // ExportDataReferenceSettings.
                settings.ObjectLists = new ExportDataReferenceSettings[_objectLists.Count];
                var i = 0;
                foreach (var referenceSettings in _objectLists.Values)
                    settings.ObjectLists[i++] = referenceSettings.ToServerSettings();
            }
            if (!IncludeAllEvents)
            {
                // The event id set is assigned as it stands, and the views, signature types,
                // prototypes and accesses below follow the same pattern.
                settings.Events = _events;
            }
            // An explicit handler set is needed when either the reference or any stored class
            // limits its handlers. When all of these flags are true, EventHandlers stays unset.
            if (!IncludeAllEventHandlers || 
                _classes
                    .Values
                    .Any(c => !c.IncludeAllEventHandlers))
            {
                // Получение всех обработчиков без указания класса
                var allHandlers = new HashSet<int>();
                // With the reference-level flag true, every class-less handler of MasterGroup is
                // included. Handlers with a class are left to the per-class loop below.
                if (IncludeAllEventHandlers)
                {
                    foreach (var handler in MasterGroup.EventHandlers)
                    {
                        if (handler.Class is null)
                            allHandlers.Add(handler.Id); // Класса нет - он реально без указания класса
                        // Иначе значит есть класс и его смотрим ниже
                    }
                }
                else
                {
                    // Otherwise only the chosen class-less handler ids are taken.
                    allHandlers.AddRange(_eventHandlers);
                }

                // Добавление всех обработчиков для каждого указанного класса
                foreach (var classSettings in _classes.Values)
                {
                    // Only classes stored in _classes contribute, so on this path the handlers of
                    // classes never added are left out, even when IncludeAllClasses is true.
                    // Example: handlers 1 (no class), 2 (class 10) and 3 (class 20), with the
                    // reference flag true and only class 10 stored, its flag false and
                    // GetEventHandlers yielding 2. The result is {1, 2}, and handler 3 is dropped.
                    if (classSettings.IncludeAllEventHandlers)
                    {
                        var classId = classSettings.ClassObject.Id;
                        foreach (var handler in MasterGroup.EventHandlers)
                        {
                            // Class?.Id gives null for class-less handlers, and null never equals
                            // the int classId, so those handlers never match here.
                            var handlerClassId = handler.Class?.Id;
                            if (handlerClassId == classId)
                                allHandlers.Add(handler.Id);
                        }
                    }
                    else
                    {
                        // A limited class contributes whatever its GetEventHandlers returns.
                        allHandlers.AddRange(classSettings.GetEventHandlers());
                    }
                }

                // Because allHandlers is a HashSet, a handler reached through both the reference
                // level and a class appears once.
                settings.EventHandlers = allHandlers;
            }
            // Dialog groups are sent whenever any were added, since they have no IncludeAll flag.
            if (_dialogGroups != null && _dialogGroups.Count > 0)
            {
                settings.DialogGroups = new SelroLia.DOCs.Data.ExportDialogGroupSettings[_dialogGroups.Count];
                var i = 0;
                foreach (var dialogGroupSettings in _dialogGroups.Values)
                    settings.DialogGroups[i++] = dialogGroupSettings.ToServerSettings();
            }
            if (!IncludeAllViews)
            {
                settings.Views = _views;
            }
            if (!IncludeAllSignatureTypes)
            {
                settings.SignatureTypes = _signatureTypes;
            }
            if (!IncludeAllPrototypes)
            {
                settings.Prototypes = _prototypes;
            }
            // IncludeAllAccesses is the flag declared next to the access set at the top of the
            // class; like the other flags it defaults to true.
            if (!IncludeAllAccesses)
            {
                settings.Accesses = _accesses;
            }
            return settings;
        }
    }
}
