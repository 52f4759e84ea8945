/*
 * A delay state whose length is a Duration parameter, optionally measured against a linked
 * calendar. It always creates a task and reports that it supports duration. Calendar reads and
 * writes the link. StorageCalendar reads the stored linked object through an extension on the same
 * relation guid.
 */
using System;

using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Calendar;
using SelroLia.DOCs.Model.References.Links.Extensions;

namespace SelroLia.DOCs.Model.References.Procedures
{
    public class DelayOfObject : StateObject
    {
        internal DelayOfObject(StateReference reference)
            : base(reference)
        {
        }

        public DurationParameter Duration
        {
            get { return (DurationParameter)ParameterValues[Fields.Duration]; }
        }

        public CalendarReferenceObject Calendar
        {
            get { return GetObject(Relations.Calendar) as CalendarReferenceObject; }
            set { SetLinkedObject(Relations.Calendar, value); }
        }

        // База данных календаря, используемого для расчета длительности задачи 
        public CalendarReferenceObject StorageCalendar => this.GetStorageLinkedObject<CalendarReferenceObject>(Relations.Calendar);

        protected override bool IsAlwaysCreateTask
        {
            get { return true; }
        }

        public override bool SupportDuration
        {
            get { return true; }
        }

        public static class Fields
        {
            public static readonly Guid Duration = new Guid("837845bd-42dd-4819-87fb-879f34895d65");
        }

        /// <summary>
        /// This guid identifies the calendar link used by both Calendar and StorageCalendar.
        /// </summary>
        public static class Relations
        {
            public static readonly Guid Calendar = new Guid("187ce987-4fe0-4f12-96da-3f4ad765c2aa");
        }
    }
}
