/*
 * Models one booking of a non-expendable resource against a project element over a date range, and
 * keeps three linked values in step: the booked Number, the UtilisationInPercent fraction and the
 * Start/End dates. The link and parameter change handlers choose which value to recompute. When
 * FixNumber is set, Number stays and utilisation is derived from it; otherwise Number is derived
 * as utilisation times the work time that the resource manager reports for the range. The
 * _lockRecalc flag stops recalculation from re-entering while the class writes those values
 * itself. Flags gathered during an edit are consumed in OnSaving and OnSave to reorder the
 * project's bookings and refresh workloads, and the static factories fill new bookings while the
 * static ResourcesUsedReference lock is held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.ResourcesUsed;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.CalendarChanges;
using SelroLia.DOCs.References.PlanningCategories;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.ProjectResources;
using SelroLia.DOCs.References.WorkTime;
using SelroLia.DOCs.Resources.ProjectManagement;

namespace SelroLia.DOCs.References.ResourcesUsed
{
    public class NonExpendableResourcesUsedReferenceObject : ResourcesUsedReferenceObject
    {
        /// <summary>
        /// Only when this is true and _predefinedResourcesIDs is non-null does
        /// GetPredefinedResourcesIDs return the cached IDs instead of the base result.
        /// </summary>
        private bool _isChildrenAsPredefined = false;
        /// <summary>
        /// Set on the first read of CalendarChanges, so the lookup runs at most once even when it
        /// yields null.
        /// </summary>
        private bool _isCalendarChangesEvaluated;
        private CalendarChangesReference _calendarChanges;

        /// <summary>
        /// While true, OnParameterChanged skips the date, number and utilisation recalculation.
        /// RecalcUtilisation, RecalcNumber(lockRecalc: true) and the three Move methods set it
        /// around their own writes, so those writes do not cascade.
        /// </summary>
        private bool _lockRecalc;
        /// <summary>
        /// Raised when Number or FixNumber changes during an edit, so that OnSave refreshes the
        /// project element workload. It is cleared in OnBeginChanges and again in OnSave.
        /// </summary>
        private bool _numberChanged;
        /// <summary>
        /// Raised when FixNumber changes. OnSaving reads it to choose the group flag for reordering
        /// and then realigns fixed end dates; it is cleared at the start of each edit.
        /// </summary>
        private bool _fixedChanged;
        /// <summary>
        /// Asks the project to reorder its resource usages on save. Resource link changes, number
        /// or fix changes on fixed bookings, index moves and end-time recalculation all raise it,
        /// and OnSave clears it.
        /// </summary>
        private bool _correctResourceUsagesOrder;
        /// <summary>
        /// The manager the booking belonged to before its resource link lost an object, captured
        /// once per change cycle so that OnSaving can tell it about the resource change.
        /// </summary>
        private ResourcesManager _previousResourceManager;
        /// <summary>
        /// Ids of all descendants of a resource, filled by SetResourceChildrenAsPredefined and
        /// cleared by UnSetResourceChildrenAsPredefined.
        /// </summary>
        private List<int> _predefinedResourcesIDs;

        internal NonExpendableResourcesUsedReferenceObject(ResourcesUsedReference reference)
            : base(reference)
        {
        }

        public CalendarChangesReference CalendarChanges
        {
            get
            {
                // Resolved lazily: a shared dictionary is tried first and, when it holds nothing,
                // the project's calendar reference is used and stored in the dictionary. A missing
                // project leaves the value null, and because the evaluated flag is already set,
                // null is then returned on every later read.
                if (_calendarChanges == null && !_isCalendarChangesEvaluated)
                {
                    _isCalendarChangesEvaluated = true;
                    _calendarChanges = GetRefFromDictionary();

                    if (_calendarChanges != null)
                    {
                        return _calendarChanges;
                    }

                    _calendarChanges = Project != null ? (CalendarChangesReference)Project.CalendarChanges.Reference : null;
                    AddRefToDictionary(_calendarChanges);
                }

                return _calendarChanges;
            }
        }

        public double AverageNumber
        {
            get
            {
                // Number spread per day. For example, a Number of 40 over a span the time manager
                // counts as 5 days gives 8, and a zero-day span gives 0 instead of dividing by
                // zero.
                var days = ResourceTimeManager.CalcDurationInDays(StartDate.Value, EndDate.Value);
                return days == 0 ? 0 : Number.Value / days;
            }
        }

        public PercentParameter UtilisationInPercent => (PercentParameter)this[FieldKeys.UtilisationInPercent];
        public GuidParameter GroupUsed => (GuidParameter)this[FieldKeys.GroupUsed];

        protected override void OnLinkChanged(LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject)
        {
            base.OnLinkChanged(link, addedObject, removedObject);

            if (link.LinkGroup.Guid == RelationKeys.ResourcesLink)
            {
                // Any change to the resource link forces a reorder on save.
                _correctResourceUsagesOrder = true;

                // The old manager is captured only when an object was removed while a resource is
                // still linked and nothing was captured yet, so several relinks within one edit
                // keep the first manager.
                if (Resource != null && removedObject != null && _previousResourceManager == null)
                {
                    _previousResourceManager = _resourcesManager;
                }

                if (Resource != null)
                {
                    // A concrete resource replaces any group link, and the values are then
                    // recomputed against that resource's work time.
                    this.SetLinkedObject(RelationKeys.ResourceGroupLink, null);
                    Recalc();
                }
            }
            else if (link.LinkGroup.Guid == RelationKeys.ResourceGroupLink && ResourceGroupLink != null)
            {
                Recalc();
            }
            else if (link.LinkGroup.Guid == RelationKeys.PlanningCategoryLink)
            {
                // A new planning category changes the available time. Fixed bookings keep Number
                // and refresh utilisation; the others keep utilisation and refresh Number.
                if (FixNumber.Value)
                {
                    RecalcUtilisation();
                }
                else
                {
                    RecalcNumber();
                }
            }
        }

        protected override void OnParameterChanged(Parameter p, object oldValue)
        {
            base.OnParameterChanged(p, oldValue);

            if (p == null)
            {
                return;
            }

            // Number and FixNumber changes are recorded before the lock checks below, so the
            // save-time bookkeeping still happens while recalculation is suppressed.
            if (p.ParameterInfo.Guid == FieldKeys.Number ||
                p.ParameterInfo.Guid == FieldKeys.FixNumber)
            {
                if (p.ParameterInfo.Guid == FieldKeys.FixNumber)
                {
                    _fixedChanged = true;
                }

                _numberChanged = true;

                // A number change needs reordering only for fixed bookings or ones whose fix flag
                // has just toggled.
                if (!_correctResourceUsagesOrder)
                {
                    if (FixNumber.GetBoolean() || _fixedChanged)
                    {
                        _correctResourceUsagesOrder = true;
                    }
                }
            }
            //Иначе будет пересчет трудозатрат, который изменяет порядок при изменении положения ресурса, а в реальности положение задачи еще не изменилось.
            if (p.ParameterInfo.Guid == FieldKeys.Index && FixNumber.GetBoolean())
            {
                _correctResourceUsagesOrder = true;
            }

            // From here on derived values are recomputed. Either the reference-wide lock or the
            // local _lockRecalc skips all of it, which keeps writes made by the Recalc and Move
            // methods from triggering a second round.
            if (IsRecalcLocked) return;

            if (_lockRecalc) return;

            // A utilisation change derives Number from the new fraction.
            if (p.ParameterInfo.Guid == FieldKeys.UtilisationInPercent)
            {
                RecalcNumber(p.ParameterInfo.Guid == FieldKeys.EndDate || p.ParameterInfo.Guid == FieldKeys.StartDate);
                RaiseParameterChanged(p);
            }
            if (p.ParameterInfo.Guid == FieldKeys.EndDate || p.ParameterInfo.Guid == FieldKeys.StartDate)
            {
                // For date changes, fixed bookings keep Number and derive utilisation, and the
                // others derive Number with the local lock held, so the Number write does not
                // re-enter the Number branch below.
                if (FixNumber.Value)
                {
                    RecalcUtilisation();
                }
                else
                {
                    RecalcNumber(p.ParameterInfo.Guid == FieldKeys.EndDate || p.ParameterInfo.Guid == FieldKeys.StartDate);
                }

                RaiseParameterChanged(p);
            }
            else if (p.ParameterInfo.Guid == FieldKeys.Number)
            {
                // A Number change may first move the end date, when the project times by
                // resources, and utilisation is then derived from the new Number and dates.
                RecalcEndTime();
                RecalcUtilisation();
                RaiseParameterChanged(p);
            }
        }

        protected override bool OnSaving()
        {
            // An inverted range is rejected by throwing, before base validation runs, rather than
            // by returning false.
            if (StartDate.Value > EndDate.Value)
            {
                throw new InvalidOperationException(Texts.ResourceEndDateLessThanBeginDateErrorText);
            }

            if (!base.OnSaving())
                return false;

            // The former manager is told about the resource change unless it was destroyed, and is
            // then forgotten so that the next save does not repeat the call.
            if (_previousResourceManager != null)
            {
                if (!_previousResourceManager.Destroyed)
                {
                    _previousResourceManager.ChangeRUResource(this);
                }

                ResetPreviousResourcesManager();
            }


            if (_correctResourceUsagesOrder || IsAdded)
            {
                var projectResManager = Project?.ResourcesManager;
                // The project manager registers the booking only when it is new, not a copy, and
                // the manager is loaded, and only if this booking has no manager or a different
                // one.
                if (!HasResourceManager || !ReferenceEquals(_resourcesManager, projectResManager))
                {
                    //Если не было изменения ресурса, то менеджер ресурсов определял текущий учет, значит - лишние действия.
                    if (projectResManager != null && projectResManager.IsLoaded && IsAdded && !IsCopy)
                    {
                        projectResManager.AddRU(this);
                    }
                }

                //Ресурсы, фиксируемые по Календарю нужно сортировать в начале и по факту пересчитывать раньше ресурсов по трудоемкости. 
                //иначе возможны случаи указания трудоемкости, больше, чем по календарям и уталнение не должно превышать 100% для интервала.
                var isGroup = ((Resource as NonExpendableResourcesReferenceObject)?.IsGroup ?? false) 
                                || _fixedChanged && !FixNumber.GetBoolean();

                Project?.CorrectResourceUsagesOrder(this, false, isGroup);

                if (IsAdded)
                {
                    projectResManager?.DeleteRU(Id);
                }
            }

            if (_fixedChanged)
            {
                _fixedChanged = false;
                //После сортировки нужно подкорректировать даты фиксированных ресурсов.
                UpdateFixedRuEndDate();
            }

            return true;
        }

        /// <summary>
        /// Drops the captured previous manager; OnSaving calls this after notifying that manager.
        /// </summary>
        internal void ResetPreviousResourcesManager()
        {
            _previousResourceManager = null;
        }

        protected override void OnBeginChanges(bool isAdded)
        {
            // Each edit starts with clean number and fix flags. _correctResourceUsagesOrder is
            // deliberately kept here, because the link changes that raise it can come before the
            // edit begins, and it is cleared in OnSave instead.
            _numberChanged = false;
            _fixedChanged = false;
            base.OnBeginChanges(isAdded);
        }

        protected override void OnSave(bool isAdded)
        {
            base.OnSave(isAdded);

            // After the base save, the project element's workload is recomputed whenever the
            // number, the order or an addition changed, and both flags are cleared first.
            if (_numberChanged || _correctResourceUsagesOrder || isAdded)
            {
                _numberChanged = false;
                _correctResourceUsagesOrder = false;

                UpdateProjectElementResourcesWorkLoad();
            }
        }

        protected override void OnDelete()
        {
            base.OnDelete();

            // The workload is refreshed without this booking, and the project then reorders with
            // its deletion flag set to true.
            UpdateProjectElementResourcesWorkLoad();

            Project?.CorrectResourceUsagesOrder(this, true, false);
        }

        internal override double GetValueForInterval(DateTime start, DateTime end)
        {
            // Delegates to the resource manager, without cancellation.
            return base.ResourceManager.GetValueForInterval(this, start, end, CancellationToken.None);
        }


        /// <summary>
        /// Takes the share of Number that falls into the part of the query inside the booking,
        /// proportional to hours, then divides it by utilisation. For example, a 48-hour booking
        /// with Number 24 and utilisation 0.5, queried over 12 of its hours, gives 24*12/48 = 6 and
        /// then 6/0.5 = 12; zero utilisation gives 0.
        /// </summary>
        internal override double GetLimitForInterval(DateTime start, DateTime end)
        {
            //Ограничиваем обработку только интервалом, за который идет расчет.
            DateTime s = start < StartDate.Value ? StartDate.Value : start;
            DateTime e = end > EndDate.Value ? EndDate.Value : end;

            // A booking with equal start and end makes this zero hours, and the limit below is
            // then 0.
            var reesWorkTime = EndDate.Value - StartDate.Value;
            var interval = e - s;

            var limitByResTime = Math.Abs(reesWorkTime.TotalHours) > double.Epsilon ? Number.Value * interval.TotalHours / reesWorkTime.TotalHours : 0;

            return Math.Abs(UtilisationInPercent.Value) > Double.Epsilon ? limitByResTime / UtilisationInPercent.Value : 0;
        }

        internal override ReferenceObject CreateCopy(DateTime start, DateTime end, double value, PlanningCategory category)
        {
            // Copies through the reference, then overrides the dates, Number and category on the
            // copy before the result set's EndChanges. The result is null when there is no
            // reference or the copy is of another type.
            var copyResultSet = Reference?.CopyReferenceObject(this);
            var copyObject = copyResultSet?.GetNewObject(this) as NonExpendableResourcesUsedReferenceObject ?? null;
            if (copyObject != null)
            {
                copyObject.StartDate.Value = start;
                copyObject.EndDate.Value = end;
                copyObject.Number.Value = value;
                copyObject.StoragePlanningCategory = category;
            }
            copyResultSet?.EndChanges();

            return copyObject;
        }

        public override void CorrectStartEndTime(ParameterInfo parameterInfo)
        {
            // Snaps only the date that changed to its work day start or end, using the booking's
            // own work time manager. Any other parameter does nothing, and the value is written
            // only when it differs, so no extra change event fires.
            var workTimeManager = ResourceManager?.GetWMByRU(this);
            if (workTimeManager == null)
            {
                return;
            }

            if (parameterInfo.Guid == FieldKeys.StartDate)
            {
                var start = StartDate.GetDateTime();
                var resultStart = workTimeManager.GetWorkDayStart(start);
                if (resultStart != StartDate.Value)
                {
                    StartDate.Value = resultStart;
                }
            }
            else if (parameterInfo.Guid == FieldKeys.EndDate)
            {
                var end = EndDate.GetDateTime();
                var resultEnd = workTimeManager.GetWorkDayEnd(end);
                if (resultEnd != EndDate.Value)
                {
                    EndDate.Value = resultEnd;
                }
            }
        }

        public override void SetGroupUsedGuid(Guid groupUsedGuid)
        {
            GroupUsed.Value = groupUsedGuid;
        }

        internal void CorrectStartEndTime()
        {
            // Pulls both ends inward onto working time: the start may only move forward to the
            // next work time, and the end may only move back to the previous work time end, so the
            // range never grows.
            var workTimeManager = ResourceManager?.GetWMByRU(this);
            if (workTimeManager == null)
            {
                return;
            }

            var start = workTimeManager.IsIncludedInWorkingInterval(StartDate.Value, false)
                ? StartDate.Value
                : workTimeManager.GetNextWorkTime(StartDate.Value);
            if (start > StartDate.Value)
            {
                StartDate.Value = start;
            }

            var end = workTimeManager.IsIncludedInWorkingInterval(EndDate.Value, false)
                ? EndDate.Value
                : workTimeManager.GetPreviousWorkTimeEnd(EndDate.Value);
            if (end < EndDate.Value)
            {
                EndDate.Value = end;
            }
        }


        /// <summary>
        /// Получить объем по utilisation
        /// </summary>
        internal double GetValueForIntervalFromUtilisation(DateTime start, DateTime end)
        {
            return base.ResourceManager.GetValueForIntervalFromUtilisation(this, start, end, CancellationToken.None);
        }

        internal override void MoveResourceUsing(WorkTimeManager workTimeManager, int days, bool forward)
        {
            if (workTimeManager == null)
            {
                return;
            }

            // Both new dates are computed from the current values before anything is written, so
            // the end shift does not depend on the already-moved start.
            var startDate = forward
                ? workTimeManager.AddDaysToWorkDate(StartDate.Value, days)
                : workTimeManager.SubtractDaysFromWorkDate(StartDate.Value, days);

            var endDate = forward
                ? workTimeManager.AddDaysToWorkDate(EndDate.Value, days, false)
                : workTimeManager.SubtractDaysFromWorkDate(EndDate.Value, days, false);

            // Dates are written with _lockRecalc held, so the move keeps Number and utilisation as
            // they are. The finally block releases the lock even if EndChanges throws.
            _lockRecalc = true;
            try
            {
                base.BeginChanges();

                StartDate.Value = startDate;
                EndDate.Value = endDate;

                EndChanges();
            }
            finally
            {
                _lockRecalc = false;
            }
        }

        internal override void MoveStartToDate(DateTime start)
        {
            var workTimeManager = ResourceTimeManager;
            if (workTimeManager == null)
            {
                return;
            }

            // The working duration is measured before the move and reapplied from the new start,
            // so the booking keeps its length in work time and not in calendar time.
            var interval = workTimeManager.CalcTaskDuration(StartDate.Value, EndDate.Value);

            _lockRecalc = true;
            try
            {
                base.BeginChanges();

                StartDate.Value = start;
                EndDate.Value = workTimeManager.CalcTaskEndTime(start, interval);

                EndChanges();
            }
            finally
            {
                _lockRecalc = false;
            }
        }

        internal override void MoveEndToDate(DateTime end)
        {
            var workTimeManager = ResourceTimeManager;
            if (workTimeManager == null)
            {
                return;
            }

            // Mirror of MoveStartToDate: the end is placed first, and the start is computed back
            // from it over the same working duration.
            var interval = workTimeManager.CalcTaskDuration(StartDate.Value, EndDate.Value);

            _lockRecalc = true;
            try
            {
                base.BeginChanges();

                EndDate.Value = end;
                StartDate.Value = workTimeManager.CalculateTaskStartTime(end, interval);

                EndChanges();
            }
            finally
            {
                _lockRecalc = false;
            }
        }

        public void Recalc(bool force = false, bool reload = true)
        {
            // The reference-wide lock is honoured unless force is set, and PreventChange always
            // blocks the call. The recalculation runs inside Modify, with reload passed through.
            if (IsRecalcLocked && !force)
            {
                return;
            }
            if (PreventChange)
            {
                return;
            }

            this.Modify(x =>
            {
                if (x.FixNumber.Value)
                {
                    RecalcUtilisation(force);
                }
                else
                {
                    RecalcNumber(true, force);
                }
            }, true, reload);
        }

        internal void RecalcEndTime()
        {
            // Acts only when the project calculates time by resources and the booking is fixed and
            // planned. The end date then comes from the ordered-usage calculation run over this
            // booking alone from its start, and a reorder on save is requested.
            if (Project != null && Project.Project != null && Project.Project.CalcTimeByResources &&
                this.FixNumber.Value && this.IsPlanned)
            {
                this.EndDate.Value = ResourceManager.CalcDatesByOrderedResourceUsage(new List<ResourcesUsedReferenceObject> { this }, StartDate.GetDateTime(), true);
                _correctResourceUsagesOrder = true;
            }
        }

        public void RecalcUtilisation(bool force = false)
        {
            if (IsRecalcLocked && !force)
            {
                return;
            }

            if (ResourceTimeManager == null)
            {
                return;
            }

            _lockRecalc = true;
            // Utilisation is Number divided by the work time available in the range after other
            // bookings. For example, a Number of 20 against 40 available hours gives 0.5, and a
            // Number at or below zero, or no available time, gives 0.
            double value = Number.GetDouble();

            if (value < double.Epsilon)
            {
                UtilisationInPercent.Value = 0;
            }
            else
            {
                // Получим трудоемкость с учетом интервалов, загруженных другими РЕСУ
                // Для одного РЕСУ с фиксированной трудоемкостью другие
                // РЕСУ не учитываются. Поэтому пересчет дает не правильный
                // результат, при наложениии подзадачи (наложение присоединенного)
                // на родителя. Получается, что получаемая трудоемкость в РЕСУ
                // подзадачи меньше требуемой, т.к. часть интервалов занято
                // вставкой по весам.
                double totalResourceValue = ResourceManager.CalcWorkTimeWithCheckingChanges(this,
                    StartDate.Value, EndDate.Value, CancellationToken.None);

                UtilisationInPercent.Value = Math.Abs(totalResourceValue) > double.Epsilon ? value / totalResourceValue : 0;
            }

            _lockRecalc = false;
        }

        /// <summary>
        /// Number is utilisation times the available work time; for example, 0.5 times 40 hours
        /// gives 20. The local lock is raised only when the caller asks for it, and the finally
        /// block releases it also on the early return when there is no time manager.
        /// </summary>
        public void RecalcNumber(bool lockRecalc = false, bool force = false)
        {
            if (IsRecalcLocked && !force)
            {
                return;
            }

            if (lockRecalc)
            {
                _lockRecalc = true;
            }

            try
            {
                if (ResourceTimeManager == null)
                {
                    return;
                }

                double utilisationInPercent = UtilisationInPercent.GetDouble();

                // Получим трудоемкость с учетом интервалов, загруженных другими РЕСУ
                Number.Value = utilisationInPercent == 0 ? 0 : utilisationInPercent * ResourceManager.CalcWorkTimeWithCheckingChanges(this,
                    StartDate.Value, EndDate.Value, CancellationToken.None);
            }
            finally
            {
                if (lockRecalc)
                {
                    _lockRecalc = false;
                }
            }
        }

        /// <summary>
        /// Create new resources used object
        /// </summary>
        /// <param name="reference">Resources used reference</param>
        /// <param name="project">Project element</param>
        /// <param name="resource">Resource</param>
        /// <param name="group">Resource group</param>
        /// <param name="start">Start</param>
        /// <param name="end">End</param>
        /// <param name="value">Value</param>
        /// <param name="ustilisation">Utilisation</param>
        /// <param name="isActual">Actual</param>
        /// <returns>Resources used</returns>
        [Obsolete("Use CreateNewResourcesUsedObject(.., PlanningCategory category)")]
        public static ReferenceObject CreateNewResourcesUsedObject(Reference reference,
            ReferenceObject project, ReferenceObject resource, ReferenceObject group,
            DateTime start, DateTime end, double value, double ustilisation, bool isActual)
        {
            // The system category is chosen from the actual/planned flag. The resource is cast
            // explicitly, so passing any object that is not a ProjectResourcesReferenceObject
            // throws InvalidCastException.
            PlanningCategory category = PlanningCategoriesHelper.GetSystemCategory(isActual, reference.Connection, reference.FindStorageInReference());

            return CreateNewResourcesUsedObject(reference, project, (ProjectResourcesReferenceObject)resource, group, start, end, value, ustilisation, category, Math.Abs(value) > double.Epsilon);
        }

        public static ReferenceObject CreateNewResourcesUsedObject(Reference reference,
            ReferenceObject project, ProjectResourcesReferenceObject resource, ReferenceObject group,
            DateTime start, DateTime end, double value, double ustilisation, PlanningCategory category)
        {
          // Any nonzero value makes the new booking fixed by number; a zero value leaves it driven
          // by utilisation.
          return CreateNewResourcesUsedObject(reference, project, resource, group, start, end, value, ustilisation, category, Math.Abs(value) > double.Epsilon);
        }

        internal static ReferenceObject CreateNewResourcesUsedObject(Reference reference,
            ReferenceObject project, ProjectResourcesReferenceObject resource, ReferenceObject group,
            DateTime start, DateTime end, double value, double ustilisation, PlanningCategory category, bool fixNumber)
        {
            var resourcesUsedClass = reference.Classes.Find(new Guid("8473c817-68fd-479c-a4c3-d6b3b405ea5d"));

            // Throws when the reference creates an object of another type for that class.
            var newObject = reference.CreateReferenceObject(resourcesUsedClass) as NonExpendableResourcesUsedReferenceObject;
            if (newObject == null)
            {
                throw new Exception("newObject not created");
            }
            try
            {
                // The static lock stops each assignment below from recomputing the values.
                // FixNumber is written last, and the lock is released in finally even if an
                // assignment throws.
                ResourcesUsedReference.LockRecalc();
          
                newObject.StartDate.Value = start;
                newObject.EndDate.Value = end;
                newObject.ProjectElementResLinks = project;
                newObject.Resource = resource;
                newObject.StoragePlanningCategory = category;
                if (group != null)
                {
                    newObject.ResourceGroupLink = group;
                }
                newObject.Number.Value = value;
                newObject.UtilisationInPercent.Value = ustilisation;

                newObject.FixNumber.Value = fixNumber;

            }
            finally
            {
                ResourcesUsedReference.UnLockRecalc();
            }
         

            // EndChanges is not called here; CreateCopy below calls it on its result.
            return newObject;
        }

        internal static ReferenceObject CreateCopy(NonExpendableResourcesUsedReferenceObject ru)
        {
            if (ru == null)
            {
                throw new ArgumentNullException("resourceUsed");
            }

            // The copy takes every field over from the source, including its FixNumber, so the new
            // booking is driven the same way.
            ReferenceObject newObject = CreateNewResourcesUsedObject(ru.Reference,
                ru.ProjectElementResLinks, ru.Resource, ru.ResourceGroupLink,
                ru.StartDate.Value, ru.EndDate.Value, ru.Number.Value,
                ru.UtilisationInPercent.Value, ru.StoragePlanningCategory, ru.FixNumber);

            newObject.EndChanges();

            return newObject;
        }

        public void AddCalendarChanges()
        {
            if (!(ProjectElementResLinks is ProjectElement project))
            {
                return;
            }

            var calendar = project.CalendarChanges.Reference;
            var calendarClass = calendar.Classes.Find(CalendarChangesTypes.Keys.CalendarWorkClassObject);

            // Before any events are raised, the undo manager is pointed at the calendar reference,
            // so the calendar entries created for those events can be undone.
            var undoManager = project?.ResourcesManager?.RuReference?.UndoManager;
            if (undoManager != null)
            {
                undoManager.SetReference(calendar);
            }

            // Each checked day that is not working time raises an out-of-date event. A booking
            // that starts and ends on the same date has only its start checked.
            bool isIncludedInWorkingInterval = PlanInStepWorktimeCalculator.IsIncludedInWorkingInterval(ResourceTimeManager, StartDate.Value, CalendarChanges, true, Project?.Project?.PlanStepUnit);
            if (!isIncludedInWorkingInterval)
            {
                RaiseResourceUsingOutOfDate(StartDate.Value.Date, calendar, calendarClass);
            }
            
            if (StartDate.Value.Date == EndDate.Value.Date)
            {
                return;
            }

            // обработка начала 

            // если трудоемкость посчитана правильно, то если стартовая дата выходной - это должен быть ПКВ

            if (StartDate.Value.DayOfWeek == DayOfWeek.Saturday)
            {
                // For a Saturday start, the following Sunday is checked too, unless that Sunday is
                // the end date, which the final check covers.
                DateTime currentDay = StartDate.Value.AddDays(1);
                if (currentDay.Date != EndDate.Value.Date)
                {
                    bool isIncludedInWorkingIntervalCurrent = PlanInStepWorktimeCalculator.IsIncludedInWorkingInterval(ResourceTimeManager, currentDay, CalendarChanges, true, Project?.Project?.PlanStepUnit);

                    if (!isIncludedInWorkingIntervalCurrent)
                    {
                        RaiseResourceUsingOutOfDate(currentDay, calendar, calendarClass);
                    }
                }
            }

            if (EndDate.Value.DayOfWeek == DayOfWeek.Sunday)
            {
                // For a Sunday end, the preceding Saturday is checked too, unless it is the start
                // date already checked above.
                DateTime currentDay = EndDate.Value - new TimeSpan(1, 0, 0, 0);
                if (currentDay.Date != StartDate.Value.Date)
                {
                    bool isIncludedInWorkingIntervalCurrent = PlanInStepWorktimeCalculator.IsIncludedInWorkingInterval(ResourceTimeManager, currentDay, CalendarChanges, true, Project?.Project?.PlanStepUnit);

                    if (!isIncludedInWorkingIntervalCurrent)
                    {
                        RaiseResourceUsingOutOfDate(currentDay, calendar, calendarClass);
                    }
                }
            }

            // The end check passes no plan step unit, unlike the other checks.
            bool isIncludedInWorkingIntervalEnd = PlanInStepWorktimeCalculator.IsIncludedInWorkingInterval(ResourceTimeManager, EndDate.Value, CalendarChanges, true, null);
            
            if (!isIncludedInWorkingIntervalEnd)
            {
                RaiseResourceUsingOutOfDate(EndDate.Value, calendar, calendarClass);
            }
        }

        public void SetResourceChildrenAsPredefined(ProjectResourcesReferenceObject resource)
        {
            if (resource == null)
                return;

            _isChildrenAsPredefined = true;
            // Caches the Ids of every descendant returned by the recursive load. A null resource
            // returns early and leaves the earlier state as it was.
            _predefinedResourcesIDs = resource.Children.RecursiveLoad(
                false).Select(ru => ru.SystemFields.Id).ToList();
        }

        public void UnSetResourceChildrenAsPredefined()
        {
            _isChildrenAsPredefined = false;
            _predefinedResourcesIDs = null;
        }

        public override List<int> GetPredefinedResourcesIDs()
        {
            // Falls back to the base list unless children were set as predefined.
            if (_isChildrenAsPredefined && _predefinedResourcesIDs != null)
            {
                return _predefinedResourcesIDs;
            }
            return base.GetPredefinedResourcesIDs();
        }

        internal override bool IsSummaryValueRu(bool isPlannedRu)
        {
            // For actual sums only IsActual counts. For planned sums a booking counts only when it
            // is planned and GroupUsed is empty.
            if (!isPlannedRu)
                return this.IsActual;
            else
                return GroupUsed.IsEmpty && IsPlanned;
        }
    }
}
