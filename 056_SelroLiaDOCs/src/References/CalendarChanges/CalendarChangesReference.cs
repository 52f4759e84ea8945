/*
 * Stores calendar change objects and presents them as a collection of work-time changes, one entry
 * per date. Only objects that are neither deleted nor in the recycle bin take part. Changes that
 * share a date are merged into a private wrapper. The wrapper counts the day as a work day only if
 * every change on it is a work day, and it then lists all of their intervals. For example, two
 * work-day objects on one date, 09–12 and 13–17, enumerate as one day with two intervals. If
 * either of them were non-work, the day would have no intervals. The nested factory builds both
 * the reference and its class tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.WorkTime;

namespace SelroLia.DOCs.References.CalendarChanges
{
    public class CalendarChangesReference : SpecialReference<CalendarChangeObject>, IWorkTimeChangeCollection
    {
        public class Factory : SpecialReferenceFactory<CalendarChangesReference, CalendarChangesTypes>
        {
            internal Factory()
            {
            }

            public override CalendarChangesReference CreateReference(ParameterGroup masterGroup)
            {
                return new CalendarChangesReference(masterGroup);
            }

            public override CalendarChangesTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new CalendarChangesTypes(masterGroup);
            }
        }

        public static readonly System.Guid ReferenceId = new System.Guid("751e602a-3542-4482-af40-ad78f90557ad");

        /// <summary>
        /// Looks for the earliest change on or after the given day. A non-work change, or no change
        /// at all, is returned as is. A work-day change is instead returned as a wrapper that
        /// merges every change on that same date.
        /// </summary>
        public IWorkTimeChange GetNearestChangeDay(DateTime date)
        {
            var changesPeriod =
                GetWorkTimeChanges()
                .Where(o => o.Date >= date.Date)
                .ToList();

            var nearestChange = changesPeriod.OrderBy(o => o.Date).FirstOrDefault();
            if (nearestChange == null || !nearestChange.IsWorkDay)
            {
                return nearestChange;
            }

            return new WorkTimeChangeWrapper(nearestChange.Date, changesPeriod.Where(o => o.Date.Date == nearestChange.Date));
        }

        /// <summary>
        /// Enumeration yields merged per-date wrappers, never the raw objects.
        /// </summary>
        public IEnumerator<IWorkTimeChange> GetEnumerator()
        {
            return GroupByDate(GetWorkTimeChanges()).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Filters out objects that are deleted or in the recycle bin, so they affect neither
        /// grouping nor the nearest-day search.
        /// </summary>
        private IEnumerable<IWorkTimeChange> GetWorkTimeChanges()
        {
            return Objects.AsList
                .Where(o => !o.IsDeleted && !o.IsInRecycleBin);
        }

        /// <summary>
        /// Groups by IWorkTimeChange.Date, which is already cut to the day, so different times on
        /// one date fall into one group.
        /// </summary>
        private IEnumerable<IWorkTimeChange> GroupByDate(IEnumerable<IWorkTimeChange> calendarChanges)
        {
            return calendarChanges
                   .GroupBy(o => o.Date)
                   .Select(g => new WorkTimeChangeWrapper(g.Key, g));
        }

        private CalendarChangesReference(ParameterGroup masterGroup)
            : base(masterGroup)
        {
        }

        public new CalendarChangesTypes Classes
        {
            get
            {
                return (CalendarChangesTypes)base.Classes;
            }
        }

        /// <summary>
        /// Returns null for class objects that are not a CalendarChangesType.
        /// </summary>
        protected override CalendarChangeObject CreateReferenceObjectForClass(Model.Classes.ClassObject classObject)
        {
            CalendarChangesType cc = classObject as CalendarChangesType;
            if (cc == null)
            {
                return null;
            }

            if (cc.IsCalendarChangesClassObject)
            {
                return new CalendarChangeObject(this);
            }

            return new CalendarChangeObject(this);
        }

        private sealed class WorkTimeChangeWrapper : IWorkTimeChange
        {
            private List<IWorkTimeChange> _collection;

            public WorkTimeChangeWrapper(DateTime date, IEnumerable<IWorkTimeChange> calendarChanges)
            {
                Date = date;

                // The changes are copied once, so the work-day flag and the later interval lists
                // come from the same snapshot.
                _collection = new List<IWorkTimeChange>(calendarChanges);

                // An empty group is never a work day. With no entries, All would be true, so the
                // Count test prevents an empty group from passing as a work day.
                IsWorkDay = _collection.Count > 0 && _collection.All(o => o.IsWorkDay);
            }

            public DateTime Date
            {
                get;
                private set;
            }

            public bool IsWorkDay
            {
                get;
                private set;
            }

            /// <summary>
            /// A day that is not a work day exposes no intervals, even if some of its members are
            /// work days.
            /// </summary>
            public IEnumerable<IWorkingInterval> WorkTimeIntervals
            {
                get
                {
                    if (!IsWorkDay)
                    {
                        return Enumerable.Empty<IWorkingInterval>();
                    }

                    return _collection.SelectMany(o => o.WorkTimeIntervals);
                }
            }
        }
    }
}
