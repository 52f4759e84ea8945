/*
 * Models one work time entry: it exposes the date, period and priority parameters, caches the date
 * parts as plain values, and links the entry to working intervals, users and equipment. The cached
 * values are filled on first read and cleared by OnReloadObject and OnParameterChanged, so they
 * stay in step with the parameters. ContainsDate returns false here and is overridden by date-rule
 * subclasses such as YearlyObject, which read the cached values. IWorkTimeObject is implemented
 * explicitly, routing StartDate through the virtual GetStartDate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;

namespace SelroLia.DOCs.References.WorkTime
{
    public class WorkTimeReferenceObject : SpecialReferenceObject<WorkTimeReference>, IWorkTimeObject
    {
        /// <summary>
        /// Hides the base FieldKeys; every key here is a parameter GUID read through the indexer.
        /// </summary>
        public new class FieldKeys
        {
            public static readonly Guid
            Name = new Guid("4cdd9578-78c5-4398-8f47-acb74722a1a3"),
            DayOfWeek = new Guid("9838aad2-8b8e-46dd-804d-849017682b89"),
            DayOfMonth = new Guid("6629fd23-5771-4f3b-9cd3-35c16005737c"),
            Month = new Guid("8d3c0cd9-7214-428d-b41a-d4e0e35f2b6e"),
            Year = new Guid("c3661a37-0394-433c-bdd7-5599ee02e623"),
            StartDate = new Guid("2a6202a5-a5c5-4f06-ba07-26cc446853ee"),
            EndDate = new Guid("5911b54b-9588-4c5e-88c2-2663b228dd6b"),
            Period = new Guid("3bc114bd-9d05-4e91-93b9-3526661ee81c"),
            Priority = new Guid("f573a68c-df71-4b0e-b6b0-69dab9f450bb");
        }

        public new class RelationKeys
        {
            public static readonly Guid
            WorkTimeIntervals = new Guid("7158789e-4985-4bb6-99a2-a2eb555084fb"),
            Users = new Guid("d68904c5-8e6a-4c5d-af5e-dd5492da4b76"),
            Equipment = new Guid("d4d62ed7-4962-420d-933f-52eda472edda");
        }

        #region Кешированные значения параметров

        /// <summary>
        /// Null means not yet read. The ?? assignment reads the parameter once, converts it to int,
        /// and keeps it until a change or reload clears it.
        /// </summary>
        private int? _dayOfWeek;
        public int DayOfWeekValue => _dayOfWeek ?? (_dayOfWeek = DayOfWeek).Value;

        private int? _dayOfMonth;
        public int DayOfMonthValue => _dayOfMonth ?? (_dayOfMonth = DayOfMonth).Value;

        private int? _month;
        public int MonthValue => _month ?? (_month = Month).Value;

        private int? _year;
        public int YearValue => _year ?? (_year = Year).Value;

        /// <summary>
        /// StartDateValue goes through the StartDate property, so a missing parameter caches
        /// DateTimeParameter.MinValue.
        /// </summary>
        private DateTime? _startDate;
        public DateTime StartDateValue => _startDate ?? (_startDate = StartDate).Value;

        private bool? _isStartDateSet;
        public bool IsStartDateSetValue => _isStartDateSet ?? (_isStartDateSet = IsStartDateSet).Value;

        private DateTime? _endDate;
        public DateTime EndDateValue => _endDate ?? (_endDate = EndDate).Value;

        private bool? _isEndDateSet;
        public bool IsEndDateSetValue => _isEndDateSet ?? (_isEndDateSet = IsEndDateSet).Value;

        #endregion

        /// <summary>
        /// All caches are cleared before the base reload, so the next read of any Value property
        /// fetches the reloaded parameter.
        /// </summary>
        protected override void OnReloadObject(bool throwOnError, bool lockObject)
        {
            _dayOfWeek = default;
            _dayOfMonth = default;
            _month = default;
            _year = default;
            _startDate = default;
            _isStartDateSet = default;
            _endDate = default;
            _isEndDateSet = default;

            base.OnReloadObject(throwOnError, lockObject);
        }

        protected override void OnParameterChanged(Parameter p, object oldValue)
        {
            // A null parameter skips cache clearing but is still passed to the base handler.
            if (p != null)
            {
                var key = p.ParameterInfo.Guid;

                // Changes to Name, Period or Priority match no branch, because none of them is
                // cached.
                if (key == FieldKeys.DayOfWeek)
                    _dayOfWeek = default;
                else if (key == FieldKeys.DayOfMonth)
                    _dayOfMonth = default;
                else if (key == FieldKeys.Month)
                    _month = default;
                else if (key == FieldKeys.Year)
                    _year = default;
                else if (key == FieldKeys.StartDate)
                {
                    // The start date and its is-set flag come from the same parameter, so both
                    // caches are dropped together; EndDate below does the same.
                    _startDate = default;
                    _isStartDateSet = default;
                }
                else if (key == FieldKeys.EndDate)
                {
                    _endDate = default;
                    _isEndDateSet = default;
                }
            }

            base.OnParameterChanged(p, oldValue);
        }

        protected override void OnBeginChanges(bool isAdded)
        {
            // Only a newly added object in a slave reference gets an automatic priority.
            if (isAdded && Reference.IsSlave)
            {
                // Example: existing priorities 2, 5 and 3 give the new object priority 6. With no
                // objects, the priority is left unchanged.
                var priorities = Reference.Objects.OfType<WorkTimeReferenceObject>().Select(obj => obj.Priority.GetInt32()).ToArray();

                if (priorities.Length > 0)
                    Priority.Value = priorities.Length == 0 ? 0 : priorities.Max() + 1;
            }

            base.OnBeginChanges(isAdded);
        }

        /// <summary>
        /// Base entries match no date; date-rule subclasses override this.
        /// </summary>
        public virtual bool ContainsDate(DateTime date) => false;

        /// <summary>
        /// Virtual so that subclasses can change the start date reported through IWorkTimeObject
        /// without altering the public StartDate property.
        /// </summary>
        protected virtual DateTime GetStartDate() => StartDateValue;

        DateTime IWorkTimeObject.StartDate => GetStartDate();

        bool IWorkTimeObject.ContainsDate(DateTime date) => ContainsDate(date);

        IEnumerable<IWorkingInterval> IWorkTimeObject.WorkTimeIntervals => WorkTimeIntervals;

        /// <summary>
        /// Reads the parameter on each call; unlike the date parts, it is not cached.
        /// </summary>
        public int PriorityValue => Priority.GetInt32();

        internal WorkTimeReferenceObject(WorkTimeReference reference) : base(reference)
        {
        }

        public Int32Parameter Priority { get { return (Int32Parameter)this[FieldKeys.Priority]; } }

        public new WorkTimeType Class { get { return (WorkTimeType)base.Class; } }

        public StringParameter Name { get { return (StringParameter)this[FieldKeys.Name]; } }
        public Int32Parameter DayOfWeek { get { return (Int32Parameter)this[FieldKeys.DayOfWeek]; } }
        public Int32Parameter DayOfMonth { get { return (Int32Parameter)this[FieldKeys.DayOfMonth]; } }
        public Int32Parameter Month { get { return (Int32Parameter)this[FieldKeys.Month]; } }
        public Int32Parameter Year { get { return (Int32Parameter)this[FieldKeys.Year]; } }
        public DateTime StartDate
        {
            get
            {
                try
                {
                    // A missing StartDate parameter is not an error: it reads as
                    // DateTimeParameter.MinValue.
                    return (DateTime)(DateTimeParameter)this[FieldKeys.StartDate];
                }
                catch (ParameterNotFoundException)
                {
                    return DateTimeParameter.MinValue;
                }
            }
        }
        /// <summary>
        /// False both when the parameter is missing and when it is empty.
        /// </summary>
        public bool IsStartDateSet { get { try { return !((DateTimeParameter)this[FieldKeys.StartDate]).IsEmpty; } catch (ParameterNotFoundException) { return false; } } }
        public DateTime EndDate
        {
            get
            {
                try
                {
                    return (DateTime)(DateTimeParameter)this[FieldKeys.EndDate];
                }
                catch (ParameterNotFoundException)
                {
                    return DateTimeParameter.MinValue;
                }
            }
        }
        public bool IsEndDateSet { get { try { return !((DateTimeParameter)this[FieldKeys.EndDate]).IsEmpty; } catch (ParameterNotFoundException) { return false; } } }

        /// <summary>
        /// Only the relation object is cached in _workTimeIntervalsLink. The linked intervals are
        /// fetched anew on each enumeration, and the cache is not reset on reload.
        /// </summary>
        public IEnumerable<WorkingInterval> WorkTimeIntervals => (_workTimeIntervalsLink ?? (_workTimeIntervalsLink = Links.ToMany[RelationKeys.WorkTimeIntervals])).GetLinkedObjects<WorkingInterval>();

        #region Связь "Пользователь": Пользователь

        private OneToManyRelation _workTimeIntervalsLink;

        /// <summary>
        /// Looks up the relation on every access, unlike WorkTimeIntervals.
        /// </summary>
        public ReferenceObjectCollection Users { get { return Links.ToMany[RelationKeys.Users].Objects; } }

        #endregion
        #region Связь "Оборудование": Оборудование

        public ReferenceObjectCollection Equipment { get { return Links.ToMany[RelationKeys.Equipment].Objects; } }

        #endregion

        /// <summary>
        /// Creates the interval through CreateListObject on the WorkTimeIntervals relation.
        /// </summary>
        public ReferenceObject CreateWorkTimeInterval(Guid listObjectClass)
        {
            return CreateListObject(RelationKeys.WorkTimeIntervals, listObjectClass);
        }

        /// <summary>
        /// This overload instead asks the relation's LinkReference to create the object from the
        /// given class.
        /// </summary>
        public ReferenceObject CreateWorkTimeInterval(ClassObject listObjectClass)
        {
            return Links.ToMany[RelationKeys.WorkTimeIntervals].LinkReference.CreateReferenceObject(listObjectClass);
        }
        #region Связь "Пользователь": Пользователь

        /// <summary>
        /// Adding and removing go through the Users relation key; equipment below uses the same
        /// pattern.
        /// </summary>
        public ReferenceObject AddUser(ReferenceObject newLinkedObject)
        {
            return AddLinkedObject(RelationKeys.Users, newLinkedObject);
        }

        public bool RemoveUser(ReferenceObject linkedObject)
        {
            return RemoveLinkedObject(RelationKeys.Users, linkedObject);
        }
        #endregion
        #region Связь "Оборудование": Оборудование

        public ReferenceObject AddEquipment(ReferenceObject newLinkedObject)
        {
            return AddLinkedObject(RelationKeys.Equipment, newLinkedObject);
        }

        public bool RemoveEquipment(ReferenceObject linkedObject)
        {
            return RemoveLinkedObject(RelationKeys.Equipment, linkedObject);
        }
        #endregion
    }
}
