/*
 * Copies a project element, its whole subtree and its selected links into a destination, then
 * rebuilds what a plain object copy leaves behind. Before the copy it records a date shift per
 * source root, reads the skip list and preloads children and links in batches. During the copy,
 * SetParameters moves each new element's dates, freezes the owning project manager and files each
 * copy under its source guid. After the copy, those guid pairs drive the copying of dependencies,
 * resource records, states and linked control points. The manager lists are guarded by one lock
 * because the copy steps can run inside parallel loops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Borrowing;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.Model.ResourcesUsed;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.References.Dependencies;
using SelroLia.DOCs.References.Labels;
using SelroLia.DOCs.References.PlanningCategories;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.ProjectResources;
using SelroLia.DOCs.References.ResourcesUsed;
using SelroLia.DOCs.References.WorkTime;
using SelroLia.DOCs.Resources.ProjectManagement;

namespace SelroLia.DOCs.Model.ProjectManagement.Borrowing
{
    /// <summary>
    /// Менеджер заимствования (копирования) проекта.
    /// </summary>
    public class BorrowProjectManager : BorrowObjectManager
    {
        /// <summary>
        /// Guards _skipCopy, _createdObjects and _sourceObjects, which are touched from
        /// Parallel.ForEach bodies as well as from the main thread.
        /// </summary>
        private readonly object _locker = new object();

        /// <summary>
        /// Guids of relations and parameters that must not be copied. It is refilled from the
        /// settings before each run, and readers take a snapshot under the lock.
        /// </summary>
        private List<Guid> _skipCopy;

        private WorkTimeCalculator.DurationValue _defaultShift;
        /// <summary>
        /// Date offsets keyed by a source root element. TryGetShift finds the offset for any
        /// descendant by walking up its Parent chain.
        /// </summary>
        private Dictionary<ProjectElement, WorkTimeCalculator.DurationValue> _shifts;

        /// <summary>
        /// Maps a source element guid to its new copy. The keys are source guids, not the guids of
        /// the copies, so lookups always start from the source side.
        /// </summary>
        private Dictionary<Guid, ProjectElement> _createdObjects;
        /// <summary>
        /// Maps the same source guid to the source element, so each source and its copy share one
        /// key.
        /// </summary>
        private Dictionary<Guid, ProjectElement> _sourceObjects;

        /// <summary>
        /// Collects text about resource records whose dates could not be moved or had no resources.
        /// The text is only appended to, and it is reset for each source object.
        /// </summary>
        private StringBuilder _moveResourcesResult;

        /// <summary>
        /// Копировать метки.
        /// </summary>
        private bool _copyLabels;
        /// <summary>
        /// Сохранять плановые даты.
        /// </summary>
        private bool _savePlanDates;

        /// <summary>
        /// Becomes true once the first element has been handled in SetParameters, so later
        /// non-project elements no longer register a project manager.
        /// </summary>
        private bool _managerFound;
        /// <summary>
        /// Project managers whose PreventChanges was set to true during the copy.
        /// UnregisterProjectManagers switches them back and empties the list.
        /// </summary>
        private List<ProjectManager> _managers;
        /// <summary>
        /// Cвойство, указывающие на устанавливать параметры.
        /// </summary>
        public Action<ProjectElement, ProjectElement> OnSetParameters;
        /// <summary>
        /// Доступ к дополнительным параметрам заимствования проекта.
        /// </summary>
        public AdditionalBorrowProjectSettings Settings
        {
            get 
            {
                // The `as` cast gives null if AdditionalSettings holds any other settings type,
                // and callers in this class do not check for null.
                return AdditionalSettings as AdditionalBorrowProjectSettings;
            }
        }

        /// <summary>
        /// Создает экземпляр класса <see cref="BorrowProjectManager"/>.
        /// </summary>
        public BorrowProjectManager()
        {
        }
        /// <inheritdoc />
        protected override void AfterInitialized()
        {
            // The base initialization runs first, and only then is AdditionalSettings replaced
            // with the project-specific settings object.
            base.AfterInitialized();

            AdditionalSettings = new AdditionalBorrowProjectSettings();

            _skipCopy = new List<Guid>();

            _defaultShift = new WorkTimeCalculator.DurationValue {Days = 0, TimeSpan = TimeSpan.Zero};
            _shifts = new Dictionary<ProjectElement, WorkTimeCalculator.DurationValue>();

            _createdObjects = new Dictionary<Guid, ProjectElement>();
            _sourceObjects = new Dictionary<Guid, ProjectElement>();

            _moveResourcesResult = new StringBuilder();

            _copyLabels = false;

            _managerFound = false;
            _managers = new List<ProjectManager>();
        }

        /// <inheritdoc />
        protected override bool BeforeExecuteImplement(BorrowObjectStruct borrowStruct, CancellationToken cancellationToken)
        {
            // If the base check fails, nothing is prepared and the copy does not start.
            if (!base.BeforeExecuteImplement(borrowStruct, cancellationToken))
            {
                return false;
            }

            foreach (ReferenceObjectWithLink sourceObjectWithLink in borrowStruct.SourceObjects)
            {
                ReferenceObject sourceObject = sourceObjectWithLink.ReferenceObject;

                AdditionalBorrowProjectSettings settings = Settings;

                lock (_locker)
                {
                    _skipCopy.Clear();
                    // The skip list is rebuilt from scratch, so guids from an earlier run do not
                    // carry over.
                    _skipCopy.AddRange(settings.GetSkipCopy());
                }

                _savePlanDates = settings.IsSavePlanDates;
                // If a new start date is set, it wins over the destination's start date when the
                // shift is computed.
                DateTime? date = settings.GetNewDate();

                ProjectElement sourceProject = sourceObject as ProjectElement;

                if (sourceProject != null)
                {
                    if (date.HasValue)
                    {
                        // The offset is taken from the source project's own dates to the requested
                        // date. SetParameters later applies it to this element and, through
                        // TryGetShift, to its descendants.
                        _shifts[sourceProject] = WorkTimeCalculator.CalculateDuration(date.Value, sourceObject as ProjectElement);
                    }
                    else if (borrowStruct.DestinationObject is ProjectElement && !_savePlanDates)
                    {
                        // With no explicit date, copying into another project element aligns the
                        // copy with the destination's start. When plan dates are kept, no shift is
                        // stored and the dates are copied as they are.
                        _shifts[sourceProject] = WorkTimeCalculator.CalculateDuration(((ProjectElement)borrowStruct.DestinationObject).StartDate.Value, sourceObject as ProjectElement);
                    }
                }

                _copyLabels = settings.IsCopyLabels;

                lock (_locker)
                {
                    _createdObjects.Clear();
                    // Both maps are emptied before copying starts, so later stages see only the
                    // elements created by this run.
                    _sourceObjects.Clear();
                }

                _moveResourcesResult = new StringBuilder();

                List<ReferenceObject> objects = new List<ReferenceObject>
                {
                    sourceObject
                };

                if (sourceObject.HasChildren)
                {
                    // The whole subtree is loaded so that its links can be fetched in one pass
                    // instead of once per object during the copy.
                    objects.AddRange(sourceObject.Children.RecursiveLoad());
                }

                Reference reference = sourceObject.Reference;

                List<ParameterGroup> links = new List<ParameterGroup>();
                links.AddRange(reference.ParameterGroup.GetLinks());
                // Both link groups and one-to-one tables are candidates for preloading. Skipped
                // ones are filtered out below.
                links.AddRange(reference.ParameterGroup.OneToOneTables);

                LoadSettings settings2 = reference.LoadSettings.Clone();
                // A clone is used, so adding relations here does not change the reference's shared
                // load settings.
                settings2.AddAllParameters();

                foreach (ParameterGroup link in links)
                {
                    bool skip;

                    lock (_locker)
                    {
                        skip = _skipCopy.Contains(link.Guid);
                    }

                    if (skip)
                    {
                        continue;
                    }

                    settings2.AddRelation(link.Guid);
                }

                bool copyCalendarChages;

                lock (_locker)
                {
                    copyCalendarChages = _skipCopy.Contains(ProjectManagementReferenceObject.RelationKeys.CalendarChanges);
                }

                if ((settings.IsCopyActualResources || settings.IsCopyPlannedResources) & copyCalendarChages) 
                {
                    settings2.AddRelation(ProjectManagementReferenceObject.RelationKeys.CalendarChanges);
                }

                // The objects are preloaded with every parameter and every non-skipped relation.
                // BorrowLoadLinks splits large lists into batches.
                if (!BorrowLoadLinks(reference, objects, settings2))
                {
                    return false;
                }
            }

            return true;
        }
        /// <inheritdoc />
        protected override void AfterExecuteImplement(BorrowObjectStruct borrowStruct, CancellationToken cancellationToken)
        {
            // The project managers are released before dependencies and resources are created, so
            // those changes are no longer held back by PreventChanges.
            UnregisterProjectManagers();

            AdditionalBorrowProjectSettings settings = Settings;

            if (settings.IsCopyDependencies)
            {
                // Dependencies are copied before resources and states, while every copy exists in
                // _createdObjects.
                CopyDependencies();
            }

            CopyResources(settings.IsCopyPlannedResources, settings.IsCopyActualResources);

            // Plan-state checks stay off on all copies while states and control point links are
            // written. The finally block switches them back even if a save throws.
            ChangeCheckPlanStateOnEdit(false);

            try
            {
                if (!settings.IsReturnToPlanning)
                {
                    // States are copied only when the copy does not go back to planning. Otherwise
                    // the new elements keep the state they got when they were created.
                    CopyState();
                }

                RestoreLinkedControlPoint();
            }
            finally
            {
                ChangeCheckPlanStateOnEdit(true);
            }
        }
        /// <summary>
        /// Запретить пересчет состояния задачи при редактировании.
        /// </summary>
        /// <param name="value"></param>
        private void ChangeCheckPlanStateOnEdit(bool value)
        {
            // Acts on a snapshot of the copies, so the lock is not held while the property setters
            // run.
            foreach (ProjectElement createdElement in GetCreatedElements())
            {
                createdElement.CheckPlanStategOnEdit = value;
            }
        }

        #region Created and source elements

        private ProjectElement[] GetCreatedElements()
        {
            lock (_locker)
            {
                // Each accessor copies the data to an array under the lock, so callers can loop,
                // even in parallel, without holding the lock.
                return _createdObjects.Values.ToArray();
            }
        }

        private ProjectElement GetCreatedElementOrDefault(Guid key)
        {
            lock (_locker)
            {
                // Gives null when the source guid has no copy, for example when that element was
                // not copied.
                return _createdObjects.GetDictValueOrDefault(key);
            }
        }

        private Guid[] GetCreatedElementsIds()
        {
            lock (_locker)
            {
                return _createdObjects.Keys.ToArray();
            }
        }

        private ProjectElement[] GetSourceElements()
        {
            lock (_locker)
            {
                return _sourceObjects.Values.ToArray();
            }
        }

        private ProjectElement GetSourceElementOrDefault(Guid key)
        {
            lock (_locker)
            {
                return _sourceObjects.GetDictValueOrDefault(key);
            }
        }

        #endregion

        #region Linked control points

        /// <summary>
        /// Восстановить список контрольных точек привязанных к контрольной точке.
        /// </summary>
        private void RestoreLinkedControlPoint()
        {
            // The links are read from the source elements, because the copies still point at the
            // source control points.
            ProjectElement[] sourceElements = GetSourceElements();

            if (sourceElements.Length == 0)
            {
                return;
            }

            using (ReferenceObjectSaveSet saveSet = new ReferenceObjectSaveSet())
            {
                foreach (ProjectElement sourceObject in sourceElements)
                {
                    OneToManyLink linkedOneToManyLink = sourceObject.Links.ToMany[ProjectManagementReferenceObject.RelationKeys.LinkedControlPoints] as OneToManyLink;

                    // Only links already loaded are counted, so a source whose linked points were
                    // not loaded is left as it is.
                    if (linkedOneToManyLink.Objects.CountLoaded == 0)
                    {
                        continue;
                    }

                    ProjectElement createdObject = GetCreatedElementOrDefault(sourceObject.SystemFields.Guid);

                    if (createdObject == null)
                    {
                        continue;
                    }

                    // The copy is opened for editing and added to the shared save set, so all
                    // changes are saved together at the end.
                    createdObject.BeginChanges(false);
                    saveSet.Add(createdObject);

                    OneToManyLink oneToManyLink = createdObject.Links.ToMany[ProjectManagementReferenceObject.RelationKeys.LinkedControlPoints] as OneToManyLink;

                    // The copied list is cleared and rebuilt: copied points are swapped in, and
                    // outside points are kept.
                    oneToManyLink.RemoveAll();

                    foreach (ProjectElement linkedPoint in linkedOneToManyLink.OfType<ProjectElement>())
                    {
                        ProjectElement createdLinkedObject = GetCreatedElementOrDefault(linkedPoint.SystemFields.Guid);

                        if (createdLinkedObject != null)
                        {
                            // When the linked point was also copied, the copy links to its copy
                            // instead of the source point.
                            oneToManyLink.AddLinkedObject(createdLinkedObject);

                            OneToManyLink swappedOneToManyLink = createdLinkedObject.Links.SwappedToMany[ProjectManagementReferenceObject.RelationKeys.LinkedControlPoints] as OneToManyLink;

                            if (swappedOneToManyLink != null)
                            {
                                // If the copied point still lists the source element in its
                                // reverse link, that entry is removed so it does not point back
                                // into the source project. The point is opened for editing only
                                // once, even when several sources reach it.
                                if (swappedOneToManyLink.Any(x => x.Guid == sourceObject.Guid))
                                {
                                    if (!createdLinkedObject.Changing)
                                    {
                                        createdLinkedObject.BeginChanges(false);
                                        saveSet.Add(createdLinkedObject);
                                    }

                                    swappedOneToManyLink.RemoveLinkedObject(sourceObject);
                                }
                            }

                            continue;
                        }

                        // Сохраняем ссылку на задачи за пределами копируемого объекта
                        if (linkedPoint.Project != sourceObject.Project)
                        {
                            oneToManyLink.AddLinkedObject(linkedPoint);
                        }
                    }
                }

                // All edited copies and linked points are saved together in one batch.
                saveSet.EndChanges();
            }
        }

        #endregion

        /// <inheritdoc />
        protected override bool CheckNewObjectImplement(BorrowObjectStruct borrowStruct, BorrowObject borrowObject, ReferenceObject sourceObject, ReferenceObject parentObject, ComplexHierarchyLink link)
        {
            // Only project elements are accepted for copying. Any other reference object is
            // rejected.
            return sourceObject as ProjectElement != null;
        }
        /// <inheritdoc />
        protected override bool? ExecuteNewObjectImplement(
            BorrowObjectStruct borrowStruct,
            BorrowObject borrowObject,
            ReferenceObject sourceObject,
            ReferenceObject parentObject,
            ComplexHierarchyLink link,
            ref ReferenceObject newObject,
            ref bool useCopyEvent)
        {
            ProjectElement projectElement = sourceObject as ProjectElement;

            List<Guid> skipCopy;

            lock (_locker)
            {
                // A snapshot is taken, so the copy call works on a fixed list while other threads
                // may read the shared one.
                skipCopy = _skipCopy.ToList();
            }

            // In prototype mode the copy goes through the reference's copy set. Children are left
            // out because the borrow walk copies each child as its own object, and linked
            // prototypes are brought along.
            if (sourceObject.Reference.PrototypeMode)
            {
                CopyReferenceObjectsContext context = new CopyReferenceObjectsContext(skipCopy);
                context.ParentObject = parentObject;
                context.CopyChildren = false;
                context.CopyLinkedPrototypes = true;

                ReferenceObjectCopySet copySet = Struct.Reference.CopyReferenceObject(sourceObject, context);

                if (copySet != null)
                {
                    newObject = copySet.GetNewObject(sourceObject);
                }
            }
            else
            {
                // Outside prototype mode the element copies itself under the new parent, leaving
                // out the skipped guids.
                newObject = projectElement.CreateCopy(null, parentObject, skipCopy, false, true);
            }

            // If no copy was produced, the result is false.
            if (newObject == null)
            {
                return false;
            }

            // Dates are shifted and the pair is registered before the borrow parameter map is
            // applied, so values from that map overwrite any field SetParameters set.
            SetParameters(projectElement, newObject as ProjectElement);

            newObject.ParameterValues.SetValues(borrowObject.GetBorrowParametersMap());

            // After a successful copy the method returns null rather than true or false.
            return null;
        }

        #region Copy resources

        /// <summary>
        /// If neither planned nor actual resources were requested, nothing is loaded or created.
        /// </summary>
        private void CopyResources(bool planned, bool actual)
        {
            if (!planned && !actual)
            {
                return;
            }

            IEnumerable<ResourcesUsedReferenceObject> resourcesUsed = FindAndLoadResourcesUsed(planned, actual);

            if (resourcesUsed == null || !resourcesUsed.Any())
            {
                return;
            }

            ResourcesManager resourcesManager = null;

            // A ResourcesManager is built only when some root has a non-zero shift, because it is
            // needed only to move resource dates.
            if (_shifts.Any(x => x.Value.Days != 0 || x.Value.TimeSpan != TimeSpan.Zero))
            {
                ProjectResourcesReference resourcesReference = new ProjectResourcesReference(Struct.Reference.Connection);

                // Group records are left out. Each remaining record gives its resource id once, so
                // a resource used by many records is fetched only once.
                List<int> ids = resourcesUsed.Where(x => !x.Class.IsGroupUsedResourcesUsedReference)
                    .Select(ru => ru.Resource)
                    .Where(r => r != null)
                    .Select(r => r.SystemFields.Id)
                    .Distinct()
                    .ToList();

                if (ids.Count == 0)
                {
                    // When there are no linked resources, the reason is logged and the method
                    // returns before creating any resource records, so none are copied in this
                    // case.
                    _moveResourcesResult.Append(Environment.NewLine + string.Format(Messages.NoLinkedResources, resourcesReference.Name));
                    return;
                }

                List<ProjectResourcesReferenceObject> resources = resourcesReference.Find(ids).OfType<ProjectResourcesReferenceObject>().ToList();

                resourcesManager = ResourcesManager.GetResourcesManager(resources);
                resourcesManager.MakeLoaded(false);
            }

            CreateResourcesUsed(resourcesUsed, resourcesManager);

            // The summary workload of every copy is recalculated after its resource records exist.
            RecalcWorkload();
        }
        /// <summary>
        /// Загрузить трудресурсы объекта копирования.
        /// </summary>
        /// <param name="planned"></param>
        /// <param name="actual"></param>
        /// <returns></returns>
        private IEnumerable<ResourcesUsedReferenceObject> FindAndLoadResourcesUsed(bool planned, bool actual)
        {
            ServerConnection connection = Struct.Reference.Connection;

            if (connection == null)
            {
                // Without a server connection, an empty sequence is returned.
                return Enumerable.Empty<ResourcesUsedReferenceObject>();
            }

            ReferencesStorage referencesStorage = Struct.Reference.FindStorageInReference();

            ResourcesUsedReference reference;

            if (referencesStorage != null)
            {
                // A reference already held in the storage is reused when there is one, and a new
                // one is created only when there is none.
                reference = referencesStorage.Get(ResourcesUsedReference.ReferenceId) as ResourcesUsedReference;
            }
            else
            {
                reference = new ResourcesUsedReference(connection);
            }

            List<ReferenceObject> resourcesUsed = null;

            using (Filter filter = new Filter(reference.ParameterGroup))
            {
                ParameterGroup projectElementResLinksLink = reference.ParameterGroup.OneToOneLinks.First(link => link.Guid == ResourcesUsedReferenceObject.RelationKeys.ProjectElementResLinks);

                ReferenceObjectTerm projectTerm = new ReferenceObjectTerm(filter.Terms);
                projectTerm.Path.AddGroup(projectElementResLinksLink);
                projectTerm.Path.AddParameter(projectElementResLinksLink.SlaveGroup.OneToOneParameters.Find(SystemParameterType.ObjectId));
                projectTerm.Operator = ComparisonOperator.IsOneOf;
                // The filter matches records whose linked project element is among the keys of
                // _createdObjects, which are the source element guids.
                projectTerm.Value = GetCreatedElementsIds();

                if (!planned || !actual)
                {
                    // When only one kind is requested, a second AND term limits the records to the
                    // system planning category picked by the actual flag. When both are requested,
                    // no category filter is added.
                    PlanningCategory category = PlanningCategoriesHelper.GetSystemCategory(actual, connection, referencesStorage);

                    ParameterGroup planningCategory = reference.ParameterGroup.OneToOneLinks.First(link => link.Guid == ResourcesUsedReferenceObject.RelationKeys.PlanningCategoryLink);

                    ReferenceObjectTerm categoryTerm = new ReferenceObjectTerm(filter.Terms);
                    categoryTerm.Path.AddGroup(planningCategory);
                    categoryTerm.Operator = ComparisonOperator.Equal;
                    categoryTerm.Value = category;
                    categoryTerm.LogicalOperator = LogicalOperator.And;
                }

                resourcesUsed = reference.Find(filter);
            }

            if (resourcesUsed.Count == 0)
            {
                return Enumerable.Empty<ResourcesUsedReferenceObject>();
            }

            LoadSettings settings = reference.LoadSettings.Clone();
            settings.AddAllParameters();
            settings.AddRelation(ResourcesUsedReferenceObject.RelationKeys.ResourcesLink);
            settings.AddRelation(ResourcesUsedReferenceObject.RelationKeys.ResourceGroupLink);
            settings.AddRelation(ResourcesUsedReferenceObject.RelationKeys.UnitLink);

            // Linked project elements are loaded sorted by object id, together with resource,
            // group and unit links.
            LoadSettings projectElementResLinks = (LoadSettings)settings.AddRelation(ResourcesUsedReferenceObject.RelationKeys.ProjectElementResLinks);
            projectElementResLinks.AddSortField(projectElementResLinks.MasterGroup.SystemParameters.Find(SystemParameterType.ObjectId), SortOrder.Ascending);

            if (!BorrowLoadLinks(reference, resourcesUsed, settings))
            {
                return Enumerable.Empty<ResourcesUsedReferenceObject>();
            }

            // Records are ordered by their element's id, so that records of the same element come
            // one after another. The sequential path relies on that to look up each element only
            // once.
            return resourcesUsed.OfType<ResourcesUsedReferenceObject>().OrderBy(ru => ru.ProjectElementResLinks.SystemFields.Id);
        }
        /// <summary>
        /// Создать новые объекты трудресурсов.
        /// </summary>
        /// <param name="resourcesUsed"></param>
        private void CreateResourcesUsed(IEnumerable<ResourcesUsedReferenceObject> resourcesUsed, ResourcesManager manager)
        {
            // Records are grouped by project, so that each group is checked for a shift once.
            // TryGetShift walks up from the project to its nearest root with a stored offset.
            foreach (var groupByMasterObject in resourcesUsed.GroupBy(x => x.Project))
            {
                bool shiftDate = false;
                WorkTimeCalculator.DurationValue shift;

                if (TryGetShift(groupByMasterObject.Key, out shift))
                {
                    shiftDate = shift.Days != 0 || shift.TimeSpan != TimeSpan.Zero;
                }

                // A needed shift without a manager cannot be applied. A message is logged and the
                // group is copied without moving dates.
                if (shiftDate && manager == null)
                {
                    _moveResourcesResult.Append(Environment.NewLine + Messages.ResourcesManagerNotFound);
                    shiftDate = false;
                }

                // The settings choose between the parallel path, where each record saves itself,
                // and the sequential path, which uses one save set per group.
                if (Settings.IsParallelResourceCreating)
                {
                    ParallelResourcesUsedCreating(groupByMasterObject, manager, shiftDate);

                    continue;
                }

                SequentialResourcesUsedCreating(groupByMasterObject, manager, shiftDate);
            }
        }
        /// <summary>
        /// Создать новые трудресурсы последовательно, по одному объекту.
        /// </summary>
        /// <param name="resourcesUsed"></param>
        /// <param name="manager"></param>
        /// <param name="shiftDate"></param>
        private void SequentialResourcesUsedCreating(IEnumerable<ResourcesUsedReferenceObject> resourcesUsed, ResourcesManager manager, bool shiftDate)
        {
            ProjectElement masterObject = null;
            Guid existedElementGuid = Guid.Empty;
            DateTime sourceStartDate = DateTime.MinValue;

            // One save set collects every new record of the group, so it can be cancelled as a
            // whole if anything throws.
            ReferenceObjectSaveSet saveSet = new ReferenceObjectSaveSet();

            try
            {
                // Recalculation stays locked while the records are created. The finally block
                // unlocks it even when an exception is rethrown.
                ResourcesUsedReference.LockRecalc();

                foreach (ResourcesUsedReferenceObject sourceResourcesUsed in resourcesUsed)
                {
                    // Because the records are sorted by element, the copy and the source start
                    // date are looked up only when the element changes. For example, with elements
                    // A, A, B there are two lookups.
                    if (existedElementGuid != sourceResourcesUsed.ProjectElementResLinks.SystemFields.Guid)
                    {
                        existedElementGuid = sourceResourcesUsed.ProjectElementResLinks.SystemFields.Guid;
                        masterObject = GetCreatedElementOrDefault(existedElementGuid);

                        sourceStartDate = GetSourceElementOrDefault(existedElementGuid).StartDate.Value;
                    }

                    // Records whose element was not copied are skipped.
                    if (masterObject == null)
                    {
                        continue;
                    }

                    CreateNewResourceUsed(sourceResourcesUsed, masterObject, existedElementGuid, manager, shiftDate, false, sourceStartDate, saveSet);
                }

                saveSet.EndChanges();
            }
            catch
            {
                if (saveSet.Changing)
                {
                    saveSet.CancelChanges();
                }

                throw;
            }
            finally
            {
                ResourcesUsedReference.UnLockRecalc();
            }
        }
        /// <summary>
        /// Создать новые трудесурсы параллельно.
        /// </summary>
        /// <param name="resourcesUsed"></param>
        /// <param name="manager"></param>
        /// <param name="shiftDate"></param>
        private void ParallelResourcesUsedCreating(IEnumerable<ResourcesUsedReferenceObject> resourcesUsed, ResourcesManager manager, bool shiftDate)
        {
            // Counting forces the sequence. If it is empty, recalculation is not locked at all.
            if (resourcesUsed.Count() == 0)
            {
                return;
            }

            int current = 0;

            try
            {
                ResourcesUsedReference.LockRecalc();

                // Each body reads the maps only through the locked accessors. Each record works
                // out its own element, because there is no ordering across threads.
                Parallel.ForEach(resourcesUsed, (sourceResourcesUsed, state) =>
                {
                    Interlocked.Increment(ref current);

                    Guid existedElementGuid = sourceResourcesUsed.ProjectElementResLinks.SystemFields.Guid;
                    ProjectElement masterObject = GetCreatedElementOrDefault(existedElementGuid);

                    if (masterObject == null)
                    {
                        return;
                    }

                    CreateNewResourceUsed(sourceResourcesUsed, masterObject, existedElementGuid, manager, shiftDate, true);
                });
            }
            finally
            {
                ResourcesUsedReference.UnLockRecalc();
            }
        }
        /// <summary>
        /// Создание новой трудресурса.
        /// </summary>
        /// <param name="ru"></param>
        /// <param name="masterObject"></param>
        /// <param name="existedElementGuid"></param>
        /// <param name="manager"></param>
        /// <param name="shiftDate"></param>
        /// <param name="parallelCreating"></param>
        /// <param name="sourceStartDate"></param>
        /// <param name="saveSet"></param>
        private void CreateNewResourceUsed(ResourcesUsedReferenceObject ru, ProjectElement masterObject, Guid existedElementGuid, ResourcesManager manager, bool shiftDate, bool parallelCreating, DateTime? sourceStartDate = null, ReferenceObjectSaveSet saveSet = null)
        {
            // Each call takes its own snapshot of the skip list, because it may run on a parallel
            // worker.
            List<Guid> skipCopy;

            lock (_locker)
            {
                skipCopy = _skipCopy.ToList();
            }

            // The copy keeps the source's class and parent. The next lines point it at the copied
            // project element.
            ResourcesUsedReferenceObject newResourcesUsed = ru.CreateCopy(ru.Class, ru.Parent, skipCopy, true, true) as ResourcesUsedReferenceObject;

            // Назначение ссылки на объект к которому назначен трудресурс
            newResourcesUsed.ProjectElementResLinks = masterObject;

            // Изменение ссылки на ГУТР
            Guid groupUsed = Guid.Empty;

            // Only non-expendable and group-used records carry a group link. Every other type gets
            // Guid.Empty.
            NonExpendableResourcesUsedReferenceObject nonExpendableRu = ru as NonExpendableResourcesUsedReferenceObject;
            if (nonExpendableRu != null)
            {
                groupUsed = nonExpendableRu.GroupUsed.GetGuid();
            }
            else if (ru is GroupUsedResourcesUsedReferenceObject)
            {
                groupUsed = ((GroupUsedResourcesUsedReferenceObject)ru).GroupUsed.GetGuid();
            }

            newResourcesUsed.SetGroupUsedGuid(groupUsed);

            if (shiftDate)
            {
                // Both records get the manager: the source record supplies the calendar for the
                // move, and the copy is recalculated against it.
                newResourcesUsed.SetResourcesManager(manager);
                ru.SetResourcesManager(manager);

                if (parallelCreating)
                {
                    // In parallel mode no start date is passed in, so it is read here. If the
                    // element has no source, the value stays null and the move is skipped.
                    sourceStartDate = GetSourceElementOrDefault(existedElementGuid)?.StartDate.Value;
                }

                if (sourceStartDate.HasValue)
                {
                    bool success = MoveResourceUsed(masterObject, sourceStartDate.Value, ru, newResourcesUsed);

                    // Failed moves are logged only on the sequential path, so the shared
                    // StringBuilder is never written from several threads.
                    if (!parallelCreating && !success)
                    {
                        LogMoveResourcesResult(masterObject, ru);
                    }
                }
            }

            if (parallelCreating)
            {
                // A parallel copy saves itself at once. A sequential copy goes into the caller's
                // save set instead.
                newResourcesUsed.EndChanges();
                return;
            }

            saveSet?.Add(newResourcesUsed);
        }

        /// <summary>
        /// Перемещение трудресурса.
        /// </summary>
        /// <param name="masterObject"></param>
        /// <param name="sourceStartDate"></param>
        /// <param name="sourceResourcesUsed"></param>
        /// <param name="newResourcesUsed"></param>
        private bool MoveResourceUsed(ProjectElement masterObject, DateTime sourceStartDate, ResourcesUsedReferenceObject sourceResourcesUsed, ResourcesUsedReferenceObject newResourcesUsed)
        {
            // Without a non-empty working calendar on the new element, no offset can be computed
            // and false is returned.
            WorkTimeManager masterWorkTimeManager = masterObject?.WorkTimeManager;

            if (masterWorkTimeManager == null || masterWorkTimeManager.IsEmpty)
            {
                return false;
            }

            bool planningInDays = (bool)masterObject?.Project?.PlanInDays;
            PlanInDaysCalculationMode? planningInDaysMode = masterObject?.Project?.PlanInDaysCalculationMode;
            Unit planInDaysUnit = masterObject?.Project?.PlanStepUnit;

            // The record's offset from its element's start is measured in the element's own
            // working time, using the project's plan-in-days settings.
            var duration = WorkTimeCalculator.CalculateDuration(sourceStartDate, sourceResourcesUsed.StartDate.Value,
                planningInDays, planningInDaysMode, planInDaysUnit, masterWorkTimeManager);

            // The same working offset is applied from the copied element's start. For example, a
            // record that starts two working days after its task starts two working days after the
            // copied task.
            DateTime masterStartDate = WorkTimeCalculator.CalculateStartDate(masterObject.StartDate.Value, duration,
                planningInDays, planInDaysUnit, masterWorkTimeManager);

            WorkTimeManager useWorkTimeManager = sourceResourcesUsed.ResourceTimeManager;

            if (useWorkTimeManager == null || useWorkTimeManager.IsEmpty)
            {
                return false;
            }

            // The start is moved to the next working moment in the resource's calendar.
            masterStartDate = useWorkTimeManager.GetNextWorkTime(masterStartDate);
            // The working time of the source record is kept, so the new end is that same working
            // time counted from the new start.
            TimeSpan workTime = useWorkTimeManager.CalcTaskDuration(sourceResourcesUsed.StartDate.Value, sourceResourcesUsed.EndDate.Value);

            newResourcesUsed.StartDate.Value = masterStartDate;
            newResourcesUsed.EndDate.Value = useWorkTimeManager.CalcTaskEndTime(masterStartDate, workTime);

            var nonExpendableResourcesUsedObject = newResourcesUsed as NonExpendableResourcesUsedReferenceObject;

            if (nonExpendableResourcesUsedObject != null)
            {
                // A non-expendable record without a resource cannot be recalculated, so false is
                // returned.
                if (newResourcesUsed.Resource == null)
                {
                    return false;
                }

                nonExpendableResourcesUsedObject.Recalc(true, true);
            }

            return true;
        }
        /// <summary>
        /// Перемещение трудресурса.
        /// </summary>
        /// <param name="masterObject"></param>
        /// <param name="sourceResourcesUsed"></param>
        private void LogMoveResourcesResult(ProjectElement masterObject, ResourcesUsedReferenceObject sourceResourcesUsed)
        {
            // Each failure adds a new line starting with ">> " that names the element and the
            // record.
            _moveResourcesResult.Append(Environment.NewLine + ">> " + string.Format(Messages.ResourceUsedNotRecalced, masterObject, sourceResourcesUsed));
        }

        /// <summary>
        /// Пересчет объемов объектов.
        /// </summary>
        private void RecalcWorkload()
        {
            int current = 0;

            // Each copy is updated on its own, and the null check skips empty entries.
            Parallel.ForEach(GetCreatedElements(), (element, state) =>
            {
                Interlocked.Increment(ref current);
                element?.UpdateResourcesSummaryWorkLoad();
            });
        }

        #endregion

        #region Dependencies

        /// <summary>
        /// Копирование связей.
        /// </summary>
        private void CopyDependencies()
        {
            // FindDependencies gives a lazy sequence. Any and Count each run it again, so each
            // call can run the query again.
            IEnumerable<DependencyObject> sourceDependencies = FindDependencies();

            if (sourceDependencies == null || !sourceDependencies.Any())
            {
                return;
            }

            // Fewer than ten dependencies are saved in one save set. Larger sets are saved one by
            // one in parallel.
            if (sourceDependencies.Count() < 10)
            {
                SequentialDependenciesCreating(sourceDependencies);
                return;
            }

            ParallelDependenciesCreating(sourceDependencies);
        }
        /// <summary>
        /// Поиск зависимостей в пределах объекта копирования.
        /// </summary>
        /// <returns></returns>
        private IEnumerable<DependencyObject> FindDependencies()
        {
            ServerConnection connection = Struct.Reference.Connection;

            if (connection == null)
            {
                // Without a server connection, an empty sequence is returned.
                return Enumerable.Empty<DependencyObject>();
            }

            DependenciesReference reference = new DependenciesReference(connection);

            using (Filter filter = new Filter(reference.ParameterGroup))
            {
                // These are source guids, so the filter finds dependencies between source tasks
                // that have both been copied.
                Guid[] createdObjecIds = GetCreatedElementsIds();

                filter.Terms.AddTerm(reference.ParameterGroup.OneToOneParameters.Find(DependencyObject.FieldKeys.MasterTask), ComparisonOperator.IsOneOf, createdObjecIds);
                filter.Terms.AddTerm(reference.ParameterGroup.OneToOneParameters.Find(DependencyObject.FieldKeys.SlaveTask), ComparisonOperator.IsOneOf, createdObjecIds).LogicalOperator = LogicalOperator.And;
                // Parent-to-child dependencies are excluded, so only the remaining dependency
                // types are copied.
                filter.Terms.AddTerm(reference.ParameterGroup.OneToOneParameters.Find(DependencyObject.FieldKeys.DependencyType), ComparisonOperator.NotEqual, DependencyType.ParentToChild).LogicalOperator = LogicalOperator.And;

                return reference.Find(filter).OfType<DependencyObject>();
            }
        }
        /// <summary>
        /// Последовательное копирование связей.
        /// </summary>
        /// <param name="dependencies"></param>
        private void SequentialDependenciesCreating(IEnumerable<DependencyObject> dependencies)
        {
            // Sorting by master task lets the loop look up the master copy only when the master
            // task changes.
            dependencies = dependencies.OrderBy(d => d.MasterTask.Value);

            using (ReferenceObjectSaveSet saveSet = new ReferenceObjectSaveSet())
            {
                ProjectElement masterObject = null;
                Guid masterObjectGuid = Guid.Empty;

                foreach (DependencyObject sourceDependency in dependencies)
                {
                    if (masterObjectGuid != sourceDependency.MasterTask.Value)
                    {
                        masterObjectGuid = sourceDependency.MasterTask.Value;
                        masterObject = GetCreatedElementOrDefault(masterObjectGuid);
                    }

                    ProjectElement slaveObject = GetCreatedElementOrDefault(sourceDependency.SlaveTask.Value);

                    DependencyObject newDependency = CreateDependency(sourceDependency, masterObject, slaveObject);

                    if (newDependency != null)
                    {
                        saveSet.Add(newDependency);
                    }
                }

                // The new dependencies are saved together in one batch.
                saveSet.EndChanges();
            }
        }
        /// <summary>
        /// Параллельное копирование связей.
        /// </summary>
        /// <param name="dependencies"></param>
        private void ParallelDependenciesCreating(IEnumerable<DependencyObject> dependencies)
        {
            int count = dependencies.Count();

            int current = 0;

            // Each body looks up both ends itself, and a new dependency saves itself. A skipped
            // dependency is one that CreateDependency returned as null.
            Parallel.ForEach(dependencies, (sourceDependency, state) =>
            {
                Interlocked.Increment(ref current);

                ProjectElement masterObject = GetCreatedElementOrDefault(sourceDependency.MasterTask.Value);
                ProjectElement slaveObject = GetCreatedElementOrDefault(sourceDependency.SlaveTask.Value);

                DependencyObject newDependency = CreateDependency(sourceDependency, masterObject, slaveObject);

                newDependency?.EndChanges();
            });
        }

        /// <summary>
        /// Создать связь с ведущей и ведомой задачей.
        /// </summary>
        /// <param name="sourceDependency"></param>
        /// <param name="masterObject"></param>
        /// <param name="slaveObject"></param>
        /// <returns></returns>
        private DependencyObject CreateDependency(DependencyObject sourceDependency, ProjectElement masterObject, ProjectElement slaveObject)
        {
            // A dependency is copied only when both ends have copies. Otherwise null is returned
            // and the caller skips it.
            if (sourceDependency == null || masterObject == null || slaveObject == null)
            {
                return null;
            }

            // The copy keeps the type and other fields of the source. Only the four task and
            // project links are redirected below.
            DependencyObject newDependency = sourceDependency.CreateCopy() as DependencyObject;

            newDependency.MasterTask.Value = masterObject.SystemFields.Guid;
            newDependency.SlaveTask.Value = slaveObject.SystemFields.Guid;

            // The project guids come from the copies' projects, which may differ from the source
            // projects.
            newDependency.MasterProject.Value = masterObject.Project.SystemFields.Guid;
            newDependency.SlaveProject.Value = slaveObject.Project.SystemFields.Guid;

            return newDependency;
        }

        #endregion
        /// <summary>
        /// Копирование состояний задачь.
        /// </summary>
        private void CopyState()
        {
            // Only elements with a non-zero state need writing, because a zero state is left as it
            // is on the copy.
            IEnumerable<ProjectElement> sourceStates = GetSourceElements().Where(o => (byte)o.State != 0);

            using (ReferenceObjectSaveSet saveSet = new ReferenceObjectSaveSet())
            {
                foreach (ProjectElement sourcePoint in sourceStates)
                {
                    ProjectElement createdPoint = GetCreatedElementOrDefault(sourcePoint.SystemFields.Guid);

                    if (createdPoint == null)
                    {
                        continue;
                    }

                    createdPoint.BeginChanges(false);
                    saveSet.Add(createdPoint);
                    // State is written through the raw field, while plan-state checks are switched
                    // off by the caller.
                    createdPoint[ProjectManagementReferenceObject.FieldKeys.State].Value = (int)sourcePoint.State;
                }

                saveSet.EndChanges();
            }
        }

        #region Set Parameters

        /// <summary>
        /// A null copy is ignored, so nothing is registered for it.
        /// </summary>
        private void SetParameters(ProjectElement sourceObject, ProjectElement projectElement)
        {
            if (projectElement == null)
            {
                return;
            }

            // The first element handled, and every element of project class, registers its project
            // manager. This holds back the manager's changes until AfterExecuteImplement.
            if (!_managerFound || projectElement.Class.IsProject)
            {
                _managerFound = true;
                RegisterProjectManager(projectElement);
            }

            WorkTimeCalculator.DurationValue shift;
            // Необходимо сместить дату потому что задача (календарь) скопированнного объекта относится к той же задаче скопированной
            if (TryGetShift(sourceObject, out shift) && shift.Days != 0 || shift.TimeSpan != TimeSpan.Zero)
            {
                // The copy's start is the source start moved by the shift, worked out on the
                // copy's own calendar.
                DateTime masterStartDate = WorkTimeCalculator.CalculateStartDate(sourceObject.StartDate.Value, shift, projectElement);

                projectElement.StartDate.Value = masterStartDate;

                // The check date is shifted by the same rule, but only when the source has one.
                if (!sourceObject.CheckDate.IsEmpty)
                {
                    DateTime masterCheckDate = WorkTimeCalculator.CalculateStartDate(sourceObject.CheckDate.Value, shift, projectElement);

                    projectElement.CheckDate.Value = masterCheckDate;
                }

                // Only fixed labels carry a date that is shifted. Other labels are left unchanged.
                if (_copyLabels)  // Даты меток
                {
                    foreach (LabelObject label in projectElement.LabelObjects)
                    {
                        if (label.IsFixed.Value)
                        {
                            label.FixedDate.Value = WorkTimeCalculator.CalculateStartDate(label.FixedDate.Value, shift, projectElement);
                        }
                    }
                }
            }
            // Если для этой задачи не нужен сдвиг, но стоит сохранить плановые даты
            else if (_savePlanDates)
            {
                // With no shift and plan dates kept, the copy gets the source's start and end.
                // Each field is written only if it differs.
                if (projectElement.StartDate.Value != sourceObject.StartDate.Value)
                {
                    projectElement.StartDate.Value = sourceObject.StartDate.Value;
                }
                if (projectElement.EndDate.Value != sourceObject.EndDate.Value)
                {
                    projectElement.EndDate.Value = sourceObject.EndDate.Value;
                }
            }

            // The hook sees the copy after its dates were set and before it is registered in the
            // maps.
            if (OnSetParameters != null)
            {
                OnSetParameters(sourceObject, projectElement);
            }

            // Dictionary.Add throws if the same source guid is copied twice in one run.
            lock (_locker)
            {
                _createdObjects.Add(sourceObject.SystemFields.Guid, projectElement);
                _sourceObjects.Add(sourceObject.SystemFields.Guid, sourceObject);
            }
        }
        /// <summary>
        /// Получение смещения.
        /// </summary>
        /// <param name="projectElement"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool TryGetShift(ProjectElement projectElement, out WorkTimeCalculator.DurationValue value)
        {
            // A default value is returned when no entry is found.
            value = new WorkTimeCalculator.DurationValue();

            // The walk checks the element, then its parent, and so on. For example, a task three
            // levels below the copied project finds the project's offset.
            while (projectElement != null)
            {
                if (_shifts.TryGetValue(projectElement, out value))
                {
                    return true;
                }

                projectElement = projectElement.Parent as ProjectElement;                
            }

            return false;
        }

        /// <summary>
        /// Preloads the links of the given objects. Lists longer than 15000 objects are split into
        /// batches of at most 10000.
        /// </summary>
        private static bool BorrowLoadLinks(Reference reference, List<ReferenceObject> objects, LoadSettings settings)
        {
            const int count = 10000;

            // 15000 objects go in one call. 25000 objects give ceil(2.5) = 3 batches of 10000,
            // 10000 and 5000.
            if (objects.Count > 1.5 * count)
            {
                int iterations = (int)Math.Ceiling((double)(objects.Count) / count);

                for (int iteration = 0; iteration < iterations; iteration++)
                {
                    ReferenceObject[] batch = new ReferenceObject[Math.Min(count, objects.Count - iteration * count)];
                    // Each batch copies its slice of the list, starting at iteration * count.
                    objects.CopyTo(iteration * count, batch, 0, batch.Length);

                    reference.LoadLinks(batch.ToList(), settings);
                }
            }
            else
            {
                reference.LoadLinks(objects, settings);
            }

            // The result is always true, so callers never take their failure branch because of
            // this method.
            return true;
        }

        #region Project managers

        /// <summary>
        /// A project without a manager is skipped, and a manager already in the list is not added
        /// twice.
        /// </summary>
        private void RegisterProjectManager(ProjectElement projectElement)
        {
            ProjectManager projectManager = projectElement.Project?.ProjectManager;

            if (projectManager != null && !_managers.Contains(projectManager))
            {
                projectManager.PreventChanges = true;
                _managers.Add(projectManager);
            }
        }

        /// <summary>
        /// All managers collected during the copy are released, and the list is emptied for the
        /// next run.
        /// </summary>
        private void UnregisterProjectManagers()
        {
            foreach (ProjectManager projectManager in _managers)
            {
                projectManager.PreventChanges = false;
            }

            _managers.Clear();
        }

        #endregion

        #endregion
    }
}
