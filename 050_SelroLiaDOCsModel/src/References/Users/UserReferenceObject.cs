/*
 * Represents a user or user group and adds helpers that collect descendant users through recursive
 * loads, find the effective work calendar by walking up the parent hierarchy, and gather work-time
 * elements from the object, its ancestors and the global calendar. The BeginChanges overloads set
 * ChangeChildrenAccess to true on Active Directory parent groups where it was false, call the base
 * method, and then reset those same groups. Work-time elements are cached in _workTimeElements,
 * which both GetWorkTimeElements and the WorkTimeManager delegates fill and ClearWorkTimeElements
 * empties, so the next read rebuilds the list.
 */
namespace SelroLia.DOCs.Model.References.Users
{
    using Macros;
    using Parameters;
    using References;
    using References.Calendar;
    using References.Links;
    using SelroLia.DOCs.References.WorkTime;
    using Search;
    using Structure;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using SelroLia.DOCs.Model.Search;

    public class UserReferenceObject : SpecialReferenceObject<UserReference>
    {
        /// <summary>
        /// Parameter GUIDs read through the object indexer; ClientConfiguration also selects a
        /// dedicated parameter type in Parameters.CreateParameter.
        /// </summary>
        public static class Fields
        {
            public static readonly Guid Description = new Guid("c96c2bbf-8563-47c0-8842-a1e2cc42092a");
            public static readonly Guid FullName = new Guid("BEB2D7D1-07EF-40AA-B45B-23EF3D72E5AA");
            public static readonly Guid ClientConfiguration = new Guid("605608c3-8410-4cb3-8932-64b36b903b36");
        }

        /// <summary>
        /// Link group GUIDs; UsersToCalendarLink and UsersToWorkingTimeLink are matched by
        /// LinkToCalendar and LinkToCalendarChanges.
        /// </summary>
        public static class RelationKeys
        {
            public static readonly Guid Equipment = new Guid("e619155b-e4a6-4618-8351-f7f5830a749d");
            public static readonly Guid UsersToCalendarLink = new Guid("151ed598-0348-40a0-8f7f-43d28f337dd2");
            public static readonly Guid UsersToWorkingTimeLink = new Guid("fb6dcd08-d7a2-476f-aec0-2946db3ffc8b");
            public static readonly Guid CachingFileServer = new Guid("94d15dcc-4a6d-43a8-a8b6-be327ef61058");
        }

        /// <summary>
        /// Created on first access of WorkTimeManager and kept afterwards, so the
        /// calendar-or-hierarchy choice in CreateWorkTimeManager is made only once.
        /// </summary>
        private WorkTimeManager _workTimeManager;
        /// <summary>
        /// Shared cache of work-time elements; null means not yet built, and any non-null list is
        /// returned as is, without checking for changes.
        /// </summary>
        private List<WorkTimeReferenceObject> _workTimeElements;

        internal UserReferenceObject(UserReference reference)
            : base(reference)
        {
        }

        public new UserType Class => base.Class as UserType;
        public bool IsUser => this is User;
        public bool IsGroup => Class.CanContainChildren;

        public StringParameter FullName => (StringParameter)this[Fields.FullName];
        public StringParameter Description => (StringParameter)this[Fields.Description];

        public override ReferenceObject BeginChanges(Model.Classes.ClassObject newClass)
        {
            // Only groups whose flag is currently false are captured, so the finally block resets
            // exactly these and leaves groups that already had it set untouched.
            var parents = Parents
                .OfType<ActiveDirectoryUsersGroup>()
                .Where(g => !g.ChangeChildrenAccess)
                .ToArray();

            // The finally block restores the flags even when the base call throws.
            try
            {
                foreach (var parent in parents)
                    parent.ChangeChildrenAccess = true;

                return base.BeginChanges(newClass);
            }
            finally
            {
                foreach (var parent in parents)
                    parent.ChangeChildrenAccess = false;
            }
        }

        public override async ValueTask<ReferenceObject> BeginChangesAsync(Model.Classes.ClassObject newClass, CancellationToken token = default)
        {
            // Parents are loaded first so that the filter below works on the full parent set.
            await Parents.LoadAsync(token)
                .ConfigureAwait(false);

            var parents = Parents
                .OfType<ActiveDirectoryUsersGroup>()
                .Where(g => !g.ChangeChildrenAccess)
                .ToArray();

            try
            {
                foreach (var parent in parents)
                    parent.ChangeChildrenAccess = true;

                // The flags stay raised for the whole awaited base call and are reset only after
                // it completes or fails.
                return await base.BeginChangesAsync(newClass, token)
                    .ConfigureAwait(false);
            }
            finally
            {
                foreach (var parent in parents)
                    parent.ChangeChildrenAccess = false;
            }
        }

        private class Parameters : ReferenceObjectParameters
        {
            public Parameters(UserReferenceObject owner)
                : base(owner)
            {
            }

            /// <summary>
            /// Password and master password fields get PasswordParameter, client configuration gets
            /// ClientConfigurationParameter, and every other field falls back to the base factory.
            /// </summary>
            protected override Parameter CreateParameter(ParameterInfo info)
            {
                if (info.Guid == User.Fields.Password || info.Guid == User.Fields.MasterPassword)
                    return new PasswordParameter(this, info);
                if (info.Guid == Fields.ClientConfiguration)
                    return new ClientConfigurationParameter(this, info);

                return base.CreateParameter(info);
            }
        }

        public List<User> GetAllInternalUsers()
        {
            return GetAllInternalUsers(true);
        }

        /// <summary>
        /// With reloadChildren a new loader restricted to classes inheriting from UserBaseType runs
        /// recursively from this object; otherwise the existing Children collection is reused and
        /// loaded only when its state is not Loaded. In both paths OfType&lt;User&gt; drops groups
        /// from the result.
        /// </summary>
        public virtual List<User> GetAllInternalUsers(bool reloadChildren)
        {
            if (reloadChildren)
            {
                using var filter = CreateAllInternalUsersFilter();
                var result = Reference.CreateLoader(filter, this).RecursiveLoad();
                return result
                    .OfType<User>()
                    .ToList();
            }
            else
            {
                var load = Children.State != LoadState.Loaded;
                var result = Children.RecursiveLoad(load);
                return result
                    .OfType<User>()
                    .ToList();
            }
        }

        public List<UserReferenceObject> GetAllInternalUsersAndGroups()
        {
            return GetAllInternalUsersAndGroups(true);
        }

        /// <summary>
        /// Same as GetAllInternalUsers, but the filter has no class term, so groups are kept along
        /// with users and both are returned as UserReferenceObject.
        /// </summary>
        public virtual List<UserReferenceObject> GetAllInternalUsersAndGroups(bool reloadChildren)
        {
            if (reloadChildren)
            {
                using var filter = new Filter(Reference.ParameterGroup);
                var result = Reference.CreateLoader(filter, this).RecursiveLoad();
                return result
                    .OfType<UserReferenceObject>()
                    .ToList();
            }
            else
            {
                var load = Children.State != LoadState.Loaded;
                var result = Children.RecursiveLoad(load);
                return result
                    .OfType<UserReferenceObject>()
                    .ToList();
            }
        }

        /// <summary>
        /// Asynchronous form of GetAllInternalUsers(bool); both branches fill a single result list
        /// that is narrowed to User at the end.
        /// </summary>
        public async Task<IReadOnlyList<User>> GetAllInternalUsersAsync(bool reloadChildren, CancellationToken token = default)
        {
            List<ReferenceObject> result;

            if (reloadChildren)
            {
                // The filter is disposed when the if block ends, after the awaited load has
                // finished using it.
                using var filter = CreateAllInternalUsersFilter();
                result = await Reference.CreateLoader(filter, this).RecursiveLoadAsync(token)
                    .ConfigureAwait(false);
            }
            else
            {
                var load = Children.State != LoadState.Loaded;
                result = await Children.RecursiveLoadAsync(load, null, token)
                    .ConfigureAwait(false);
            }

            return result
                .OfType<User>()
                .ToList();
        }

        private Filter CreateAllInternalUsersFilter()
        {
            var filter = new Filter(Reference.ParameterGroup);
            filter.Terms.AddTerm(Reference.ParameterGroup[SystemParameterType.Class], ComparisonOperator.IsInheritFrom, Reference.Classes.UserBaseType);

            return filter;
        }

        /// <summary>
        /// When the calendar link group exists, elements come from the resolved calendar plus
        /// change records; otherwise they come from the hierarchy through GetWorkTimeElements. Both
        /// variants share the _workTimeElements cache and clear it through ClearWorkTimeElements.
        /// </summary>
        private WorkTimeManager CreateWorkTimeManager()
        {
            if (LinkToCalendar != null)
            {
                return new WorkTimeManager(() =>
                {
                    if (_workTimeElements != null)
                        return _workTimeElements;

                    var calendar = GetCalendar(true);
                    // The change links are reloaded before CalendarChanges reads them.
                    LinkToCalendarChanges?.Objects.Reload();
                    var changes = CalendarChanges;

                    _workTimeElements = new List<WorkTimeReferenceObject>();

                    // If neither a linked calendar nor a global calendar is found, the list stays
                    // empty even when change records exist; otherwise changes are placed before
                    // the calendar's working times.
                    if (calendar != null)
                    {
                        if (changes.Any())
                            _workTimeElements.AddRange(changes);

                        _workTimeElements.AddRange(calendar.WorkingTimes);
                    }

                    return _workTimeElements;
                },
                () =>
                {
                    ClearWorkTimeElements();
                });
            }

            return new WorkTimeManager(GetWorkTimeElements, ClearWorkTimeElements);
        }

        public WorkTimeManager WorkTimeManager => _workTimeManager ?? (_workTimeManager = CreateWorkTimeManager());

        public IEnumerable<WorkTimeReferenceObject> CurrentWorkTimeElements => GetObjects(WorkTimeReferenceObject.RelationKeys.Users).OfType<WorkTimeReferenceObject>();

        /// <summary>
        /// Does nothing when this object has no link group for the work-time users relation; in
        /// that case parents are not visited either. Otherwise it clears that group's objects and
        /// repeats the same step on each parent.
        /// </summary>
        public void UpdateWorkTimeElements()
        {
            var currentGroup = Links.ToMany.FirstOrDefault(g => g.LinkGroup.Guid == WorkTimeReferenceObject.RelationKeys.Users);

            if (currentGroup == null)
                return;

            Links.ToMany[WorkTimeReferenceObject.RelationKeys.Users].Objects.Clear();

            foreach (UserReferenceObject parent in Parents)
            {
                parent?.UpdateWorkTimeElements();
            }
        }

        public List<WorkTimeReferenceObject> GetWorkTimeElements()
        {
            // Without global parameters a new empty list is returned and nothing is cached.
            if (Reference.Connection.References.GlobalParameters == null)
                return new List<WorkTimeReferenceObject>();

            if (_workTimeElements != null)
            {
                return _workTimeElements;
            }

            // The cache is built as own elements, then those of all ancestors, then the global
            // calendar's working times, and is then sorted.
            _workTimeElements = CurrentWorkTimeElements.ToList();

            GetAllLevelParents().ForEach(g => _workTimeElements.AddRange(g.CurrentWorkTimeElements));

            var globalCalendar = Reference.Connection.References.GlobalParameters.GlobalCalendar;
            if (globalCalendar != null)
            {
                _workTimeElements.AddRange(globalCalendar.WorkingTimes);
            }
            // The comparer subtracts left from right, so the order is descending: orders 1, 5, 3
            // become 5, 3, 1.
            _workTimeElements.Sort((l, r) => r.SystemFields.Order.Value - l.SystemFields.Order.Value);

            return _workTimeElements;
        }

        public void ClearWorkTimeElements()
        {
            _workTimeElements = null;
        }

        /// <summary>
        /// Returns the direct parents, then each parent's ancestors in turn; an ancestor reached
        /// through two parents appears twice, once for each path.
        /// </summary>
        private List<UserReferenceObject> GetAllLevelParents()
        {
            var result = Parents.OfType<UserReferenceObject>().ToList();
            foreach (UserReferenceObject parent in Parents)
            {
                if (parent != null)
                {
                    var parentResult = parent.GetAllLevelParents();
                    result.AddRange(parentResult);
                }
            }

            return result;
        }

        /// <summary>
        /// Позволяет определить, указан ли рабочий календарь у пользователя
        /// </summary>
        private bool CalendarIsSet => LinkToCalendar != null && LinkToCalendar.LinkedObject != null;

        /// <summary>
        /// Null when the object has no link group with that GUID, which differs from a group that
        /// exists but has no linked object.
        /// </summary>
        internal OneToOneLink LinkToCalendar => Links.ToOne.FirstOrDefault(l => l.LinkGroup.Guid == RelationKeys.UsersToCalendarLink);
        internal OneToManyLink LinkToCalendarChanges => Links.ToMany.FirstOrDefault(l => l.LinkGroup.Guid == RelationKeys.UsersToWorkingTimeLink) as OneToManyLink;

        public CalendarReferenceObject Calendar => GetCalendar(false);

        /// <summary>
        /// Breadth-first walk upward. A node with an empty calendar link enqueues its unvisited
        /// parents, while a node that has no calendar link group at all is skipped without
        /// exploring its parents. Example: a user with an empty link whose parent group A links
        /// calendar C yields C; if nothing is found, the global calendar is used.
        /// </summary>
        private CalendarReferenceObject GetCalendar(bool reload)
        {
            CalendarReferenceObject result = null;

            // Храним все Id, чтобы избежать зацикливания.
            var visitedIds = new List<int>
            {
                SystemFields.Id
            };

            var queue = new Queue<UserReferenceObject>();
            queue.Enqueue(this);

            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                if (current.LinkToCalendar != null)
                {
                    if (reload)
                        current.LinkToCalendar.Reload();

                    if (current.LinkToCalendar.LinkedObject == null)
                    {
                        foreach (var parent in current.Parents.OfType<UserReferenceObject>())
                        {
                            if (!visitedIds.Contains(parent.Id))
                            {
                                visitedIds.Add(parent.Id);
                                queue.Enqueue(parent);
                            }
                        }
                    }
                    else
                    {
                        result = current.LinkToCalendar.LinkedObject as CalendarReferenceObject;
                        break;
                    }
                }
            }

            return result ?? Reference.Connection.References.GlobalParameters?.GlobalCalendar;
        }

        /// <summary>
        /// Own change records come first, sorted by Priority descending; ancestors' records are
        /// appended after them, each parent's block sorted on its own, so the combined list is not
        /// globally ordered.
        /// </summary>
        public IEnumerable<WorkTimeReferenceObject> CalendarChanges
        {
            get
            {
                var result = new List<WorkTimeReferenceObject>();
                if (LinkToCalendarChanges != null)
                {
                    result.AddRange(LinkToCalendarChanges
                        .OfType<WorkTimeReferenceObject>()
                        .OrderByDescending(wt => wt.Priority.GetInt32()));
                }

                Parents.RecursiveLoad(false);
                LoadCalendarChanges(Parents, result);

                return result;
            }
        }

        private void LoadCalendarChanges(ReferenceObjectCollection parents, List<WorkTimeReferenceObject> result)
        {
            // CalendarIsSet is checked on this object, not on the parent, so a user with a
            // directly linked calendar receives no inherited change records at any level.
            if (parents == null || CalendarIsSet)
                return;

            // All direct parents are added before any deeper level is visited, which places nearer
            // ancestors ahead of farther ones.
            var upperLevelParents = parents.OfType<UserReferenceObject>().ToArray();
            foreach (var parent in upperLevelParents)
                if (parent.LinkToCalendarChanges != null)
                {
                    result.AddRange(parent.LinkToCalendarChanges
                        .OfType<WorkTimeReferenceObject>()
                        .OrderByDescending(wt => wt.Priority.GetInt32()));
                }

            foreach (var parent in upperLevelParents)
                LoadCalendarChanges(parent.Parents, result);
        }

        /// <summary>
        /// Returning the nested Parameters class is what makes the CreateParameter override above
        /// take effect.
        /// </summary>
        protected override ReferenceObjectParameters CreateParameters()
        {
            return new Parameters(this);
        }
    }
}
