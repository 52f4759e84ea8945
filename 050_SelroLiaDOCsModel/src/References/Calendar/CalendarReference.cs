/*
 * Models a calendar reference whose objects each hold a one-to-many link to work-time objects.
 * CalendarReferenceObject reads the linked work times once, sorts them by the class's priority
 * comparer with the highest first, and caches the result. The cache is served until
 * UpdateWorkTimeElements clears the _loaded flag and reloads the link. A lazily built
 * WorkTimeManager receives both a getter for that cached list and UpdateWorkTimeElements as its
 * refresh callback. When a new object starts from a prototype, the prototype's work times are
 * copied and linked. Copying the object itself always leaves the work-time link out of the base
 * copy.
 */
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.WorkTime;

namespace SelroLia.DOCs.Model.References.Calendar
{
    /// <summary>
    /// Calendar reference whose objects are all CalendarReferenceObject and whose class tree is
    /// CalendarTypes.
    /// </summary>
    public class CalendarReference : SpecialReference<CalendarReferenceObject>
    {
        public CalendarReference(ServerConnection connection) : base(connection, SpecialReference.Calendar)
        {
        }

        /// <summary>
        /// Used only by the nested Factory, which builds the reference from an existing master
        /// parameter group instead of a connection.
        /// </summary>
        private CalendarReference(ParameterGroup masterGroup) : base(masterGroup)
        {
        }

        [System.Obsolete("Use CalendarReference(connection)")]
        public CalendarReference() : base(SpecialReference.Calendar)
        {

        }

        /// <summary>
        /// The same CalendarReferenceObject type is built for every calendar class, bound to this
        /// reference.
        /// </summary>
        protected override CalendarReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            return new CalendarReferenceObject(this);
        }

        /// <summary>
        /// Cast with as, so it yields null if the base class tree is not a CalendarTypes.
        /// </summary>
        public new CalendarTypes Classes => base.Classes as CalendarTypes;

        /// <summary>
        /// Supplies the reference and its CalendarTypes class tree from a master parameter group,
        /// and reports the reference as static.
        /// </summary>
        internal class Factory : SpecialReferenceFactory<CalendarReference, CalendarTypes>
        {
            public override bool IsStatic => true;
            public override CalendarReference CreateReference(ParameterGroup masterGroup)
            {
                return new CalendarReference(masterGroup);
            }

            public override CalendarTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new CalendarTypes(masterGroup);
            }
        }
    }

    public class CalendarReferenceObject : SpecialReferenceObject<CalendarReference>
    {
        #region Fields.Name

        /// <summary>
        /// Parameter GUIDs looked up in ParameterValues; Name backs the Name property below.
        /// </summary>
        private static class Fields
        {
            /// <summary> Имя </summary>
            public static readonly System.Guid Name = new System.Guid("39010496-d522-49a3-a2c7-fc5c9401329d");
            public static readonly System.Guid Monday = new System.Guid("c3da9b8c-2151-4873-ad14-e251be07a514");
            public static readonly System.Guid Tuesday = new System.Guid("921b56c1-39cc-473d-8494-b6d037ce4b69");
            public static readonly System.Guid Wednesday = new System.Guid("9f62edef-aa2f-4a38-8c19-8b35a5426da9");
            public static readonly System.Guid Thursday = new System.Guid("ef464584-061b-425f-8d1f-570c0cd99dee");
            public static readonly System.Guid Friday = new System.Guid("48616e9b-afe6-4600-8a95-e0a6cc4e4b22");
            public static readonly System.Guid Saturday = new System.Guid("60fec6a1-edb2-4d3e-b3e4-7bba3c892b8b");
            public static readonly System.Guid Sunday = new System.Guid("150cfefa-7be0-4f8f-a34b-9624f1a85007");
        }

        public static class HolidaysGroup
        {
            /// <summary> Праздничные  </summary>
            public static readonly System.Guid Key = new System.Guid("cefe8d0d-7926-4d8a-8a24-62978a4c1ad4");
            /// <summary> 1 – нерабочий день, 2 – сокращённый день  </summary>
            public static readonly System.Guid Date = new System.Guid("11da656e-210a-43cc-a5fa-547da9c6e9c6");
            /// <summary> Длительность рабочего времени (ч) </summary>
            public static readonly System.Guid Value = new System.Guid("7d344e9d-1224-4d68-975a-60375141f36e");
        }

        /// <summary>
        /// WorkingTimes is compared with the class's WorkingTimeLinkId in OnBeginChanges to decide
        /// whether copied work times need their links cleared.
        /// </summary>
        public static class LinkedGroups
        {
            /// <summary> Рабочее время </summary>
            public static readonly System.Guid WorkingTimes = new System.Guid("4b10ac14-991c-49bb-977d-3024f38fbb5f");
            public static readonly System.Guid CalendarLinkToWorkingTime = new System.Guid("a54876d3-bd9a-408b-b95c-955acf8fe1d6");
        }

        #endregion
        /// <summary>
        /// Created on first access to WorkTimeManager and kept for the object's lifetime.
        /// </summary>
        private WorkTimeManager _workTimeManager;
        /// <summary>
        /// Sorted snapshot of the linked work times; it is valid only while _loaded is true.
        /// </summary>
        private System.Collections.Generic.List<WorkTimeReferenceObject> _workingTimes;
        private bool _loaded;

        internal CalendarReferenceObject(CalendarReference reference) : base(reference)
        { }

        public new CalendarType Class => base.Class as CalendarType;

        /// <summary>
        /// The link group comes from the class, so different calendar classes may use different
        /// link ids; cast with as, so a link that is not one-to-many gives null.
        /// </summary>
        public OneToManyLink WorkingTimesLink => Links.ToMany[Class.WorkingTimeLinkId] as OneToManyLink;

        /// <summary>
        /// Invalidates the cache before reloading the link, so the next WorkingTimes read
        /// re-queries and re-sorts. WorkTimeManager also calls this method to refresh.
        /// </summary>
        public void UpdateWorkTimeElements()
        {
            _loaded = false;
            WorkingTimesLink.Objects.Reload();
        }

        public System.Collections.Generic.ICollection<WorkTimeReferenceObject> WorkingTimes
        {
            get
            {
                // Both checks are needed: the list is null before the first read even if the flag
                // were set.
                if (_loaded && _workingTimes != null)
                {
                    return _workingTimes;
                }

                // OrderByDescending with the class comparer puts the highest-priority work time
                // first, and ToList fixes that order until the next invalidation.
                _workingTimes = WorkingTimesLink.GetLinkedObjects<WorkTimeReferenceObject>().OrderByDescending(Class.WorkTimePriorityComparer).ToList();
                _loaded = true;
                return _workingTimes;
            }
        }

        /// <summary>
        /// Получить менеджер без инициализации графика, если это возможно (график WorkingTimes заполнен).
        /// </summary>
        public WorkTimeManager WorkTimeManager => _workTimeManager ?? (_workTimeManager = new WorkTimeManager(() => WorkingTimes, UpdateWorkTimeElements));

        /// <summary>
        /// Cast with as, so it is null if the Name value is not a string parameter.
        /// </summary>
        public Parameters.StringParameter Name => ParameterValues[Fields.Name] as Parameters.StringParameter;

        /// <summary>
        /// Reloads the link first, so the answer reflects fresh data. It stops at the first work
        /// time that has any interval, and returns false when there are no work times.
        /// </summary>
        public bool HasAnyWorkTimeInterval()
        {
            UpdateWorkTimeElements();
            foreach (WorkTimeReferenceObject item in WorkingTimes)
            {
                if (item.WorkTimeIntervals.Any())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Загрузить зачения рабочих интервалов по требованию.
        /// </summary>
        public void LoadWorkingTimes()
        {
            // Picks only work times whose interval relation has linked objects that are not yet
            // loaded; empty or already loaded relations are skipped.
            var workTimesToLoad = WorkingTimes.Where(
                wt =>
                    {
                        var intervalRelation = wt.Links.ToMany[WorkTimeReferenceObject.RelationKeys.WorkTimeIntervals];
                        return !intervalRelation.IsEmptyLinkedObjects && intervalRelation.State != LoadState.Loaded;
                    })
                .ToArray();
            if (workTimesToLoad.Length == 0)
            {
                return;
            }

            // Load settings use the parameter group of the first selected work time's reference.
            // RelationTree then fills the interval relation for all selected work times in one
            // pass.
            var loadedSettings = new LoadSettings(workTimesToLoad.First().Reference.ParameterGroup);
            loadedSettings.AddRelation(WorkTimeReferenceObject.RelationKeys.WorkTimeIntervals);
            RelationTree loadWorkTimesTree = new RelationTree(workTimesToLoad);
            loadWorkTimesTree.Fill(loadedSettings);
        }

        /// <summary>
        /// Reacts only to changes on the work-time link group and ignores a null link. Accessing
        /// WorkTimeManager here creates the manager if it does not exist yet.
        /// </summary>
        protected override void OnLinkChanged(LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject)
        {
            if (link != null)
            {
                if (link.LinkGroup.Guid == Class.WorkingTimeLinkId)
                {
                    WorkTimeManager.Refresh();
                }
            }
        }

        /// <summary>
        /// Acts only when a new object is being added from a CalendarReferenceObject prototype that
        /// has linked work times; otherwise nothing is copied.
        /// </summary>
        protected override void OnBeginChanges(bool isAdded)
        {
            CalendarReferenceObject prot = Prototype as CalendarReferenceObject;

            if (prot != null && isAdded && prot.WorkingTimesLink.Any())
            {
                ReferenceObjectCopySet copied = WorkingTimesLink.LinkReference.CopyReferenceObjects(
                    prot.WorkingTimesLink.Objects.ToArray(),
                    null,
                    false,
                    false);

                if (Class.WorkingTimeLinkId == LinkedGroups.WorkingTimes)
                {
                    foreach (ReferenceObject obj in copied)
                    {
                        // Если мы клонируем объект календаря (не класс, а объект!), то 
                        // нужно очистить содержимое привязанного объекта WorkTime. От старых объектов календаря.
                        obj.ClearLinks(LinkedGroups.WorkingTimes);
                    }
                }

                // The copies are finished with EndChanges before they are attached to this
                // object's work-time link.
                copied.EndChanges();

                foreach (ReferenceObject obj in copied)
                {
                    WorkingTimesLink.AddLinkedObject(obj);
                }
            }
        }

        /// <summary>
        /// Builds a new skip set rather than changing the caller's set, and always adds the
        /// work-time link id. For example, a null skip becomes a set holding only that id, so the
        /// base copy never copies work-time links.
        /// </summary>
        protected override ReferenceObject CreateCopyImplementation(ClassObject newClass, ReferenceObject parentObject, System.Collections.Generic.HashSet<System.Guid> skip = null, bool loadLinks = true, bool forRevision = false, bool copyLinks = true)
        {
            var hashSet = new System.Collections.Generic.HashSet<System.Guid>();
            if (skip != null)
            {
                hashSet.AddRange(skip);
            }

            if (!hashSet.Contains(Class.WorkingTimeLinkId))
            {
                hashSet.Add(Class.WorkingTimeLinkId);
            }

            return base.CreateCopyImplementation(newClass, parentObject, hashSet, loadLinks, forRevision, copyLinks);
        }
    }
}
