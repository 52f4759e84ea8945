/*
 * Holds the options for borrowing a project as a string-keyed dictionary of boxed values, filled
 * with defaults in the constructor and handed out through Parameters so callers can overwrite
 * entries. Internal readers turn those entries into copy decisions: GetSkipCopy lists the field
 * and relation keys to leave out of the copy, the Is properties answer single yes/no questions,
 * and GetNewDate gives a replacement date. Every boolean read goes through GetParameter, so a
 * missing key or a value of another type falls back to a default chosen by each caller.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.References.Accesses;
using SelroLia.DOCs.References.Labels;
using SelroLia.DOCs.References.ProjectManagement;

namespace SelroLia.DOCs.Model.ProjectManagement.Borrowing
{
    public class AdditionalBorrowProjectSettings : References.Borrowing.IAdditionalSettings
    {
        /// <summary>
        /// These strings are the dictionary keys callers use to set options through Parameters;
        /// renaming one means values stored under the old string are no longer found.
        /// </summary>
        public static readonly string ReturnToPlanning = "Borrow_ReturnToPlanning";
        public static readonly string ChangeDateFlag = "Borrow_ChangeDateFlag";
        public static readonly string SavePlanDates = "Borrow_SavePlanDates";
        public static readonly string ChangeDateValue = "Borrow_ChangeDateValue";

        public static readonly string CopyInnerDependencies = "Borrow_InnerDependencies";
        public static readonly string CopyPredefinedResources = "Borrow_PredefinedResources";
        public static readonly string CopyPlannedResources = "Borrow_PlannedResources";
        public static readonly string CopyActualResources = "Borrow_ActualResources";
        public static readonly string CopyAccesses = "Borrow_Accesses";
        public static readonly string CopyLabels = "Borrow_Labels";
        public static readonly string CopyCalendar = "Borrow_Calendar";
        public static readonly string CopyAdditionalObjects = "Borrow_AdditionalObjects";

        private Dictionary<string, object> _parameters;

        public AdditionalBorrowProjectSettings()
        {
            _parameters = new Dictionary<string, object>();
            InitParameters();
        }

        private void InitParameters()
        {
            _parameters[ReturnToPlanning] = true;
            _parameters[ChangeDateFlag] = false;
            // The default date is today's midnight plus nine hours, so today at 09:00 local time.
            _parameters[ChangeDateValue] = DateTime.Today.AddHours(9);
            _parameters[SavePlanDates] = true;

            _parameters[CopyInnerDependencies] = true;
            _parameters[CopyPredefinedResources] = true;
            _parameters[CopyPlannedResources] = true;
            _parameters[CopyActualResources] = false;
            _parameters[CopyAccesses] = false;
            _parameters[CopyLabels] = false;
            _parameters[CopyCalendar] = true;
            _parameters[CopyAdditionalObjects] = false;
        }

        /// <summary>
        /// This returns the dictionary itself, so changes made by callers are seen by every later
        /// read.
        /// </summary>
        public Dictionary<string, object> Parameters => _parameters;

        /// <summary>
        /// The first nine keys are always skipped; the rest depend on the options, so the list
        /// ranges from nine entries up to seventeen when planning return, date change and all skip
        /// branches apply.
        /// </summary>
        internal IEnumerable<Guid> GetSkipCopy()
        {
            List<Guid> result = new List<Guid>();

            result.Add(ProjectManagementReferenceObject.RelationKeys.ProjectElementResLinks);
            result.Add(ProjectManagementReferenceObject.RelationKeys.Plan);
            result.Add(ProjectManagementReferenceObject.FieldKeys.State);
            result.Add(ProjectManagementReferenceObject.FieldKeys.SummaryActualResourcesWorkLoad);
            result.Add(ProjectManagementReferenceObject.FieldKeys.SummaryPlannedResourcesWorkLoad);
            result.Add(ProjectManagementReferenceObject.FieldKeys.SummaryWorkLoad);
            result.Add(ProjectManagementReferenceObject.FieldKeys.SummaryActualWorkLoad);
            result.Add(ProjectManagementReferenceObject.FieldKeys.ResidualResourcesWorkLoad);
            result.Add(ProjectManagementReferenceObject.FieldKeys.Number);

            // The default of true here matches the constructor's value, so a removed or non-bool
            // entry still leaves out the actual dates, durations and progress.
            if (GetParameter(ReturnToPlanning, true))
            {
                result.AddRange(new[]
                {
                    ProjectManagementReferenceObject.FieldKeys.ActualDuration, ProjectManagementReferenceObject.FieldKeys.ActualDurationInDays,
                    ProjectManagementReferenceObject.FieldKeys.ActualElementId, ProjectManagementReferenceObject.FieldKeys.ActualEndDate,
                    ProjectManagementReferenceObject.FieldKeys.ActualStartDate, ProjectManagementReferenceObject.FieldKeys.Progress
                });
            }

            // These copy checks default to false, so a removed or non-bool entry skips the
            // relation even where the constructor set the option to true, as for predefined
            // resources and calendar.
            if (!GetParameter(CopyPredefinedResources, false))
            {
                result.Add(ProjectManagementReferenceObject.RelationKeys.PredefinedResources);
            }

            if (!GetParameter(CopyAccesses, false))
            {
                result.Add(ProjectManagementReferenceObject.RelationKeys.Accesses);
            }

            if (!GetParameter(CopyLabels, false))
            {
                result.Add(ProjectManagementReferenceObject.RelationKeys.Labels);
            }

            if (!GetParameter(CopyCalendar, false))
            {
                result.Add(ProjectManagementReferenceObject.RelationKeys.Calendar);
            }

            if (!GetParameter(CopyAdditionalObjects, false))
            {
                result.Add(ProjectManagementReferenceObject.RelationKeys.AdditionalInformation);
            }

            // When a new date is requested, the check date and the label fixed date are left out
            // of the copy.
            if (GetParameter(ChangeDateFlag, false))
            {
                result.AddRange(new[] {ProjectManagementReferenceObject.FieldKeys.CheckDate, LabelObject.FieldKeys.FixedDate});
            }

            return result;
        }

        /// <summary>
        /// Defaults here are false except for planning return, so IsSavePlanDates reads false if
        /// its entry is removed, though the constructor sets it true.
        /// </summary>
        internal bool IsCopyLabels => GetParameter(CopyLabels, false);
        internal bool IsCopyPlannedResources => GetParameter(CopyPlannedResources, false);
        internal bool IsCopyActualResources => GetParameter(CopyActualResources, false);
        internal bool IsCopyDependencies => GetParameter(CopyInnerDependencies, false);
        internal bool IsReturnToPlanning => GetParameter(ReturnToPlanning, true);
        internal bool IsSavePlanDates => GetParameter(SavePlanDates, false);

        /// <summary>
        /// This is a constant and is not tied to any key in the dictionary.
        /// </summary>
        internal bool IsParallelResourceCreating => true;

        internal DateTime? GetNewDate()
        {
            object parameterValue;
            // A date comes back only when planning return and date change are both true and the
            // stored value is a DateTime; for example, a date stored as a string gives null.
            if (GetParameter(ReturnToPlanning, true) && GetParameter(ChangeDateFlag)
                && Parameters.TryGetValue(ChangeDateValue, out parameterValue) && parameterValue is DateTime)
            {
                return (DateTime)parameterValue;
            }

            return null;
        }

        /// <summary>
        /// The bool type check guards the cast, so a stored string such as "true" yields the
        /// default, not true.
        /// </summary>
        private bool GetParameter(string key, bool defaultValue = false)
        {
            object parameterValue;
            if (Parameters.TryGetValue(key, out parameterValue) && parameterValue is bool)
            {
                return (bool) parameterValue;
            }

            return defaultValue;
        }
    }
}
