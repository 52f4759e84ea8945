/*
 * Models one calendar change entry, a dated day whose class says whether it is a work day, with
 * its fields stored as parameters looked up by GUID keys. Before saving, a work day's duration is
 * range-checked, and the save fails if another entry in the reference has the same date and an
 * overlapping interval. After a save or delete, the owning project element recomputes its actual
 * parameters. On a work day, editing start, end or duration updates the other two, while a flag
 * stops these updates from starting again. The entry is also handed to work-time code as an
 * IWorkTimeChange with itself as its one IWorkingInterval.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.WorkTime;
using SelroLia.DOCs.Resources.ProjectManagement;
using SelroLia.DOCs.Utils;

namespace SelroLia.DOCs.References.CalendarChanges
{
    public class CalendarChangeObject : SpecialReferenceObject<CalendarChangesReference>, IWorkTimeChange, IWorkingInterval
    {
        /// <summary>
        /// Parameter GUIDs used by the typed accessors at the end of the class and by
        /// OnParameterChanged to pick which field changed.
        /// </summary>
        public class FieldKeys
        {
            public static readonly Guid Name = new Guid("66cfe771-ca8b-455e-b536-d8e0eb3c8a83");
            public static readonly Guid Date = new Guid("e3af0c61-e6a8-4b53-ae52-385d5afed046");
            public static readonly Guid Duration = new Guid("b83d523b-81d8-4914-98d9-7d0580c6caa5");
            public static readonly Guid StartTime = new Guid("7dd01acc-ab60-4940-b56a-faa4af5e7f1c");
            public static readonly Guid EndTime = new Guid("855ba134-d295-4d47-8820-287e35b55f24");
        }

        /// <summary>
        /// Set while this object assigns its own time fields, so OnParameterChanged ignores the
        /// notifications those assignments cause.
        /// </summary>
        private bool _onParameterChange = false;
        /// <summary>
        /// Raised for each field that OnParameterChanged derives, because those assignments happen
        /// while the guard flag is set.
        /// </summary>
        public event ParameterChangedEventHandler ParameterChanged;

        /// <summary>
        /// The entry's owner is treated as a ProjectElement whose actual parameters depend on its
        /// calendar changes, so a save has it recompute them.
        /// </summary>
        protected override void OnSave(bool isAdded)
        {
            base.OnSave(isAdded);

            (MasterObject as ProjectElement).UpdateActualParameters(null);
        }

        protected override bool OnSaving()
        {
            // Only work days carry a time interval, so only they get the duration check.
            if (Class.IsWorkDay)
            {
                if (!IsAllowedDuration())
                {
                    throw new ArgumentOutOfRangeException(Messages.DurationOutOfRange);
                }
            }

            // The list is reloaded first so that the overlap check also sees entries other users
            // saved after this list was loaded.
            Reference.Objects.Reload();
            var existsObject = Reference.Objects.AsList
                .Any(cco =>
                {
                    // Dates are compared as full DateTime values, and the entry being saved is
                    // skipped so it does not clash with itself.
                    if (Equals(cco, this) || Date.Value != cco.Date.Value)
                    {
                        return false;
                    }

                    // The intervals overlap when the earlier end is not before the later start.
                    // For example, 9:00–12:00 against 12:00–17:00 gives high = low = 12:00, so
                    // intervals that only touch still count as a clash.
                    var high = EndTime.Value < cco.EndTime.Value ? EndTime.Value : cco.EndTime.Value;
                    var low = StartTime.Value > cco.StartTime.Value ? StartTime.Value : cco.StartTime.Value;

                    if (high < low)
                    {
                        return false;
                    }

                    return true;
                });

            if (existsObject)
            {
                throw new ArgumentException(Messages.CalendarChangeAlreadyExists);
            }

            return base.OnSaving();
        }

        /// <summary>
        /// A deletion changes the owner's calendar as well, so it recomputes its parameters in the
        /// same way as after a save.
        /// </summary>
        protected override void OnDelete()
        {
            base.OnDelete();

            (MasterObject as ProjectElement).UpdateActualParameters(null);
        }

        protected override void OnBeginChanges(bool isAdded)
        {
            base.OnBeginChanges(isAdded);

            if (isAdded && Class.IsWorkDay)
            {
                // With no prototype, a new work day defaults to 9:00–17:00 and 8 hours. The times
                // use the DateTime.MinValue day, and only their time of day matters.
                if (Prototype == null)
                {
                    // The flag keeps these three assignments from updating each other through
                    // OnParameterChanged.
                    _onParameterChange = true;
                    StartTime.Value = DateTime.MinValue.Add(TimeSpan.FromHours(9));
                    EndTime.Value = DateTime.MinValue.Add(TimeSpan.FromHours(17));
                    Duration.Value = TimeSpan.FromHours(8).Ticks;
                    _onParameterChange = false;
                }
            }
        }

        protected override void OnParameterChanged(Model.Parameters.Parameter p, object oldValue)
        {
            base.OnParameterChanged(p, oldValue);

            // Non-working days and notifications with no parameter need no syncing.
            if (!Class.IsWorkDay || p == null)
            {
                return;
            }

            if (p.ParameterInfo.Guid != FieldKeys.StartTime &&
                p.ParameterInfo.Guid != FieldKeys.EndTime &&
                p.ParameterInfo.Guid != FieldKeys.Duration)
            {
                return;
            }

            // Blocks the assignments below from coming back into this method.
            if (_onParameterChange)
            {
                return;
            }

            _onParameterChange = true;
            // The finally block clears the flag even when an assignment throws, so later edits are
            // still synced.
            try
            {
                DateTime start, end;
                if (p.ParameterInfo.Guid == FieldKeys.Duration)
                {
                    // When the duration changes, the start stays fixed and the end moves, unless
                    // the end would pass midnight.
                    if (IsAllowedDuration())
                    {
                        start = StartTime.Value;
                        end = start.Add(TimeSpan.FromTicks(Duration));
                        // Both values sit on the DateTime.MinValue day, so a date change means the
                        // interval crossed midnight.
                        if (end.Date == start.Date)
                        {
                            EndTime.Value = end;
                            RaiseParameterChanged(EndTime);
                        }
                        else
                        {
                            // When the end would cross midnight, it is pinned at 23:59:59 and the
                            // start moves back. For example, start 20:00 with duration 6h gives an
                            // end of 02:00 the next day, so the end becomes 23:59:59 and the start
                            // 17:59:59.
                            end = (DateTime.MinValue + TimeSpan.FromDays(1) - TimeSpan.FromSeconds(1));
                            start = end.Add(-TimeSpan.FromTicks(Duration));
                            if (EndTime.Value != end)
                            {
                                EndTime.Value = end;
                                RaiseParameterChanged(EndTime);
                            }

                            StartTime.Value = start;
                            RaiseParameterChanged(StartTime);
                        }
                    }
                    else
                    {
                        // An out-of-range duration is put back to its old value, and listeners are
                        // told so they reread it.
                        p.Value = oldValue;
                        RaiseParameterChanged(Duration);
                    }
                }
                else if (p.ParameterInfo.Guid == FieldKeys.StartTime)
                {
                    // When the start changes, the duration is kept if the interval still fits in
                    // the day.
                    start = StartTime.Value;
                    end = start.Add(TimeSpan.FromTicks(Duration));
                    if (end.Date == start.Date)
                    {
                        EndTime.Value = end;
                        RaiseParameterChanged(EndTime);
                    }
                    else
                    {
                        // Otherwise the end is pinned at 23:59:59 and the duration shrinks. For
                        // example, a start of 20:00 with 8h gives a duration of 3:59:59.
                        end = (DateTime.MinValue + TimeSpan.FromDays(1) - TimeSpan.FromSeconds(1));
                        var durationTicks = (end - start).Ticks;
                        if (EndTime.Value != end)
                        {
                            EndTime.Value = end;
                            RaiseParameterChanged(EndTime);
                        }

                        Duration.Value = durationTicks;
                        RaiseParameterChanged(Duration);
                    }
                }
                else if (p.ParameterInfo.Guid == FieldKeys.EndTime)
                {
                    // The end is moved one day forward before the duration is subtracted.
                    // Subtracting from a DateTime.MinValue-day value could fall below
                    // DateTime.MinValue and throw.
                    end = EndTime.Value.AddDays(1);
                    start = end.Add(-TimeSpan.FromTicks(Duration));
                    if (end.Date == start.Date)
                    {
                        StartTime.Value = start;
                        RaiseParameterChanged(StartTime);
                    }
                    else
                    {
                        // When the start would fall before midnight of the end's day, the start is
                        // pinned at midnight and the duration becomes the end's time of day. For
                        // example, an end of 10:00 with 12h gives a start of 00:00 and a duration
                        // of 10h.
                        start = DateTime.MinValue;
                        var durationTicks = (end - end.Date).Ticks;
                        if (StartTime.Value != start)
                        {
                            StartTime.Value = start;
                            RaiseParameterChanged(StartTime);
                        }

                        Duration.Value = durationTicks;
                        RaiseParameterChanged(Duration);
                    }
                }
            }
            finally
            {
                _onParameterChange = false;
            }
        }

        /// <summary>
        /// The handler is copied to a local first, so a subscriber removed between the null check
        /// and the call cannot cause a null call.
        /// </summary>
        protected void RaiseParameterChanged(Model.Parameters.Parameter parameter)
        {
            ParameterChangedEventHandler handler = ParameterChanged;

            if (handler != null)
            {
                handler(this, new ParameterChangedEventArgs(parameter.ParameterInfo));
            }
        }

        /// <summary>
        /// Both bounds are inclusive, and the upper bound is given in ticks. The work-day save
        /// check and the Duration edit both use this method.
        /// </summary>
        private bool IsAllowedDuration()
        {
            return TimeSpan.FromTicks(Duration) >= TimeSpan.FromSeconds(1) &&
                   TimeSpan.FromTicks(Duration) <= TimeSpan.FromTicks(863990000000);
        }

        /// <summary>
        /// Joins the entry's calendar date with the time of day of StartTime. The date stored in
        /// StartTime itself is ignored.
        /// </summary>
        public DateTime StartDate
        {
            get
            {
                return ((DateTime)Date).Date + StartTime.Value.TimeOfDay;
            }
        }

        public DateTime EndDate
        {
            get
            {
                return ((DateTime)Date).Date + EndTime.Value.TimeOfDay;
            }
        }

        /// <summary>
        /// Work-time code sees only the date, with any time part removed.
        /// </summary>
        DateTime IWorkTimeChange.Date
        {
            get
            {
                return Date.Value.Date;
            }
        }

        bool IWorkTimeChange.IsWorkDay
        {
            get
            {
                return Class.IsWorkDay;
            }
        }

        /// <summary>
        /// Each entry holds exactly one working interval, itself, and a new list is built on every
        /// read.
        /// </summary>
        IEnumerable<IWorkingInterval> IWorkTimeChange.WorkTimeIntervals
        {
            get
            {
                return new List<IWorkingInterval>
                {
                    this
                };
            }
        }

        TimeSpan IWorkingInterval.Duration
        {
            get
            {
                // Converts the stored tick count into a TimeSpan.
                return TimeSpan.FromTicks((long)Duration);
            }
        }

        DateTime IWorkingInterval.StartTime
        {
            get
            {
                return StartTime.Value;
            }
        }

        DateTime IWorkingInterval.EndTime
        {
            get
            {
                return EndTime.Value;
            }
        }

        public TimeSpan StartSpan
        {
            get
            {
                return ((IWorkingInterval)this).StartTime.TimeOfDay;
            }
        }

        public TimeSpan EndSpan
        {
            get
            {
                // Measured from midnight of the start's date, so if EndTime's date is later than
                // the start's date the span goes past 24 hours.
                return ((IWorkingInterval)this).EndTime - ((IWorkingInterval)this).StartTime.Date;
            }
        }

        internal CalendarChangeObject(CalendarChangesReference reference)
            : base(reference)
        {
        }

        /// <summary>
        /// Casts the base class to CalendarChangesType, which carries the IsWorkDay flag used
        /// throughout.
        /// </summary>
        public new CalendarChangesType Class
        {
            get
            {
                return (CalendarChangesType)base.Class;
            }
        }

        /// <summary>
        /// Each typed accessor casts the parameter stored under its FieldKeys GUID to the matching
        /// parameter type.
        /// </summary>
        public Model.Parameters.StringParameter Name
        {
            get
            {
                return (Model.Parameters.StringParameter)this[FieldKeys.Name];
            }
        }

        public Model.Parameters.DateTimeParameter Date
        {
            get
            {
                return (Model.Parameters.DateTimeParameter)this[FieldKeys.Date];
            }
        }

        public Model.Parameters.DateTimeParameter StartTime
        {
            get
            {
                return (Model.Parameters.DateTimeParameter)this[FieldKeys.StartTime];
            }
        }

        public Model.Parameters.DateTimeParameter EndTime
        {
            get
            {
                return (Model.Parameters.DateTimeParameter)this[FieldKeys.EndTime];
            }
        }

        public Model.Parameters.Int64Parameter Duration
        {
            get
            {
                return (Model.Parameters.Int64Parameter)this[FieldKeys.Duration];
            }
        }
    }
}
