/*
 * Turns reference objects into calendar appointments. GetAppointments first checks that a start or
 * end source exists. It builds a filter from the start and end paths, Duration, AllDay and
 * ReferenceFilter, then loads objects by one of four strategies: a filtered search, the root's
 * children, a recursive load, or the flat list. FillDataSourceByLoadedObjects yields a
 * ReferenceAppointment for each object id not yet seen, and ResetCache clears that record.
 * AddToLoadSettings registers the fields used by the parameters and formulas so that they are
 * loaded with the reference objects. CreateDescription and CopyFrom persist and copy the
 * reference, filter and root object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Macros.Analyzers;
using SelroLia.DOCs.Model.Scheduler.Entities;
using SelroLia.DOCs.Model.Scheduler.Logic;
using SelroLia.DOCs.Model.Scheduler.Xml;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Scheduler.Logic.CalendarCategoryParameters;
using SelroLia.DOCs.Model.Scheduler.Logic.CalendarCategoryParameters.Extensions;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Scheduler
{
    public class CalendarReferenceSetting : CalendarCategorySettingsWithParameters
    {
        /// <summary>
        /// SystemFields.Id values of the objects already yielded. ResetCache clears only this set.
        /// </summary>
        private readonly HashSet<int> _loadedObjects = new HashSet<int>();
        public CalendarReferenceSetting()
        {
        }
        public CalendarReferenceSetting(ICalculateParameterValue parameterValueCalculator) : base(parameterValueCalculator)
        {
        }
        public CalendarReferenceSetting(ICalculateParameterValue parameterValueCalculator, CalendarCategory calendarCategory) : base(parameterValueCalculator, calendarCategory)
        {
        }
        public override string GetName()
        {
            // No reference gives an empty name. The root object is added in parentheses when one
            // is set.
            if (Reference == null)
            {
                return string.Empty;
            }
            return RootReferenceObject != null
                ? $"{Texts.Reference}: {Reference} ({RootReferenceObject})"
                : $"{Texts.Reference}: {Reference}";
        }
        public Reference Reference { get; set; }
        public Filter ReferenceFilter { get; set; }
        public ReferenceObject RootReferenceObject { get; set; }
        protected override void CopyFrom(CalendarCategorySettingBase other)
        {
            base.CopyFrom(other);

            if (other is CalendarReferenceSetting calendarSetting)
            {
                Reference = calendarSetting.Reference;
                ReferenceFilter = calendarSetting.ReferenceFilter?.Clone();
                RootReferenceObject = calendarSetting.RootReferenceObject;
            }
        }
        public override CalendarSettingDescription CreateDescription()
        {
            var description = base.CreateDescription();

            description.Type = GetType().Name;

            if (Reference != null)
            {
                // The reference is stored by its parameter-group Guid and the root object by its
                // system Guid.
                description.Reference = Reference.ParameterGroup.Guid;
            }

            if (ReferenceFilter != null)
            {
                description.Filter = ReferenceFilter.Serialize();
            }

            if (RootReferenceObject != null)
            {
                description.RootReferenceObject = RootReferenceObject.SystemFields.Guid;
            }

            if (StartTimeParameter != null)
            {
                // The casts require reference-path parameters. Any other parameter type makes the
                // cast throw InvalidCastException.
                description.StartTimeParameter = ((CalendarCategorySettingReferenceParameter<DateTime>)StartTimeParameter).Serialize(ObjectSerializationMode.Guid, true);
            }
           
            if (EndTimeParameter != null)
            {
                description.EndTimeParameter = ((CalendarCategorySettingReferenceParameter<DateTime>)EndTimeParameter).Serialize(ObjectSerializationMode.Guid, true);
            }

            if (HeaderParameter != null)
            {
                description.HeaderParameter = ((CalendarCategorySettingReferenceParameter<string>)HeaderParameter).Serialize(ObjectSerializationMode.Guid, true);
            }

            if (CommentParameter != null)
            {
                description.CommentParameter = ((CalendarCategorySettingReferenceParameter<string>)CommentParameter).Serialize(ObjectSerializationMode.Guid, true);
            }

            if (AllDayParameter != null)
            {
                description.AllDayParameter = ((CalendarCategorySettingReferenceParameter<bool>)AllDayParameter).Serialize(ObjectSerializationMode.Guid, true);
            }

            return description;
        }
        public void AddToLoadSettings(Reference reference)
        {
            // AsReferencePath gives null for parameters that are not reference paths, and those
            // entries are skipped below.
            var paths = new[]
            {
                StartTimeParameter.AsReferencePath(),
                EndTimeParameter.AsReferencePath(),
                HeaderParameter.AsReferencePath(),
                CommentParameter.AsReferencePath(),
                AllDayParameter.AsReferencePath()
            };

            AddToLoadSettings(HeaderCalculatedParameter?.Formula, reference);
            AddToLoadSettings(DescriptionCalculatedParameter?.Formula, reference);
            AddToLoadSettings(StartTimeCalculatedParameter?.Formula, reference);
            AddToLoadSettings(EndTimeCalculatedParameter?.Formula, reference);
            AddToLoadSettings(DescriptionCalculatedParameter?.Formula, reference);
            AddToLoadSettings(AllDayCalculatedParameter?.Formula, reference);

            // Each path adds its own fields to the reference's LoadSettings, so the values are
            // present when the appointments read them.
            foreach (var referencePath in paths.Where(p => p != null))
            {
                referencePath.AddToLoadSettings(reference.LoadSettings);
            }
        }

        /// <summary>
        /// Null or empty formulas add nothing. Otherwise the formula is analyzed against the
        /// reference's parameter group, and the macro is disposed once its fields are registered.
        /// </summary>
        private static void AddToLoadSettings(string formula, Reference reference)
        {
            if (string.IsNullOrEmpty(formula))
            {
                return;
            }

            using (var macro = new Macros.FormulaMacro(formula, Macros.Analyzers.FormulaAnalyzer.Create(reference.ParameterGroup)))
            {
                macro.AddToLoadSettings(reference.LoadSettings);
            }
        }

        /// <summary>
        /// Objects cannot be created without a reference or in the system Files group.
        /// </summary>
        public bool CanCreateObjects => Reference != null &&
                                        Reference.ParameterGroup.Guid != SystemParameterGroups.Files;

        protected override IEnumerable<ICalendarAppointment> GetAppointmentsCore(DateTime? start, DateTime? end, CancellationToken cancellationToken)
        {
            // Uses the configured Reference. The public overload lets callers pass another
            // Reference instance.
            return GetAppointments(Reference, start, end, cancellationToken);
        }

        protected override CalendarCategorySettingBase CreateInstance()
        {
            return new CalendarReferenceSetting(ParameterValueCalculator, Category);
        }

        public IEnumerable<ICalendarAppointment> GetAppointments(Reference reference, DateTime? start, DateTime? end, CancellationToken cancellationToken)
        {
            // With no start or end parameter, plain or calculated, there is nothing to place on
            // the calendar.
            if (!IsValid())
            {
                return Enumerable.Empty<ICalendarAppointment>();
            }

            using var filter = GetCurrentFilter(reference, start, end);

            // A root object that belongs to a different Reference instance is looked up again by
            // Guid in the reference being queried.
            if (RootReferenceObject != null && !ReferenceEquals(RootReferenceObject.Reference, reference))
            {
                RootReferenceObject = reference.Find(RootReferenceObject.SystemFields.Guid);
            }

            IList<ReferenceObject> referenceObjects;
            // With any filter term, the search runs under the root object. Without one, a
            // hierarchical reference either reloads the root's direct children or loads every
            // object recursively, and a flat reference reloads its whole object list.
            if (filter != null)
            {
                referenceObjects = reference.Find(filter, RootReferenceObject);
            }
            else if (RootReferenceObject != null && reference.ParameterGroup.HasHierarchy)
            {
                RootReferenceObject.Children.Reload();
                referenceObjects = RootReferenceObject.Children;
            }
            else if (reference.ParameterGroup.HasHierarchy)
            {
                referenceObjects = reference.Objects.RecursiveLoad();
            }
            else
            {
                reference.Objects.Reload();
                referenceObjects = reference.Objects;
            }

            return FillDataSourceByLoadedObjects(referenceObjects, cancellationToken);
        }

        /// <summary>
        /// The enumeration is lazy. Cancellation stops it without throwing, and ids already in
        /// _loadedObjects are skipped, so repeated queries return only new objects.
        /// </summary>
        public IEnumerable<ICalendarAppointment> FillDataSourceByLoadedObjects(IEnumerable<ReferenceObject> referenceObjects, CancellationToken cancellationToken)
        {
            foreach (var obj in referenceObjects)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                if (_loadedObjects.Add(obj.SystemFields.Id))
                {
                    yield return new ReferenceAppointment(this, obj);
                }
            }
        }

        public override void ResetCache()
        {
            _loadedObjects.Clear();
        }
        private bool IsValid()
        {
            return StartTimeParameter != null || EndTimeParameter != null || StartTimeCalculatedParameter != null || EndTimeCalculatedParameter != null;
        }
        public override void Refresh()
        {
        }
        /// <summary>
        /// Nullable date fields must be set: when both are nullable, at least one must be set,
        /// otherwise the single nullable one must be set. Range terms follow, and the method
        /// returns null when no term was added.
        /// </summary>
        private Filter GetCurrentFilter(Reference reference, DateTime? start = null, DateTime? end = null)
        {
            var startTimeParameter = StartTimeParameter.AsReferencePath();
            var endTimeParameter = EndTimeParameter.AsReferencePath();
            var filter = new Filter(reference.ParameterGroup.ReferenceInfo);

            if (startTimeParameter?.CurrentItem is ParameterPathItem start1 && start1.Parameter is {Nullable: true} && endTimeParameter?.CurrentItem is ParameterPathItem end1 && end1.Parameter is {Nullable: true})
            {
                var tg = filter.Terms.AddGroup(LogicalOperator.Or);
                tg.AddTerm(startTimeParameter, ComparisonOperator.IsNotNull, null);
                tg.AddTerm(endTimeParameter, ComparisonOperator.IsNotNull, null);
            }
            else if (startTimeParameter?.CurrentItem is ParameterPathItem param && param.Parameter is {Nullable: true})
            {
                filter.Terms.AddTerm(startTimeParameter, ComparisonOperator.IsNotNull, null);
            }
            else if (endTimeParameter?.CurrentItem is ParameterPathItem item && item.Parameter is {Nullable : true})
            {
                filter.Terms.AddTerm(endTimeParameter, ComparisonOperator.IsNotNull, null);
            }

            if (start.HasValue)
            {
                // With an end field, the overlap test is that the end is at or after the range
                // start.
                if (endTimeParameter != null)
                {
                    filter.Terms.AddTerm(endTimeParameter, ComparisonOperator.GreaterThanOrEqual, start);
                }
                else if (startTimeParameter != null)
                {
                    if (Duration.HasValue && !Duration.Value.IsEmpty)
                    {
                        // With only a start field, the lower bound is the range start moved by
                        // Duration through ModifyDateTime.
                        var minStart = Duration.Value.ModifyDateTime(start.Value, true);
                        filter.Terms.AddTerm(startTimeParameter, ComparisonOperator.GreaterThanOrEqual, minStart);
                    }
                    else
                    {
                        // All-day objects without an all-day parameter may start up to one day
                        // before the range. For example, a range starting at 00:00 on day 10
                        // admits starts from 00:00 on day 9. With neither Duration nor all-day
                        // set, there is no lower bound.
                        if (AllDayParameter == null && AllDay == true)
                        {
                            var minStart = start.Value.AddDays(-1);
                            filter.Terms.AddTerm(startTimeParameter, ComparisonOperator.GreaterThanOrEqual, minStart);
                        }
                    }
                }
            }

            if (end.HasValue && startTimeParameter != null)
            {
                // An upper bound is applied whenever a start field exists, whatever lower bound
                // was chosen.
                filter.Terms.AddTerm(startTimeParameter, ComparisonOperator.LessThanOrEqual, end);
            }

            if (ReferenceFilter != null && ReferenceFilter.Terms.Count > 0)
            {
                // ReferenceFilter's variables and terms are cloned into an And group, so the
                // stored filter is not shared with the filter that GetAppointments disposes.
                var groupItem = filter.Terms.AddGroup(LogicalOperator.And);
                foreach (var variable in ReferenceFilter.Variables)
                {
                    groupItem.Filter.Variables.Add(variable.Clone());
                }

                foreach (var child in ReferenceFilter.Terms)
                {
                    groupItem.Add(child.Clone());
                }
            }

            return filter.Terms.Count > 0 ? filter : null;
        }
    }
}
