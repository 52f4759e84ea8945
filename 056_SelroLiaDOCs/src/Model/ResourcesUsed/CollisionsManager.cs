/*
 * Detects scheduling problems in resource-usage records and stores them for later queries. A
 * request from UpdateCollisions starts a background Task that clears earlier results and runs
 * CheckRu on each ResourcesUsedReferenceObject in storage. Each problem found becomes a
 * ResourceCollision, which Add keeps in a flat list and also merges into
 * ResourcesCollectionCollision entries grouped by type, project and resource or GroupUsed guid.
 * The query methods read that state under a reader lock. The correction methods shift, merge,
 * split or trim records, then run one fresh scan at the end.
 */
#pragma warning disable 1591

namespace SelroLia.DOCs.Model.ResourcesUsed {
    using SelroLia.DOCs.Common;
    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.Model.Classes;
    using SelroLia.DOCs.Model.ProjectManagement;
    using SelroLia.DOCs.Model.ProjectManagement.Collisions;
    using SelroLia.DOCs.Model.References;
    using SelroLia.DOCs.References.CommodityMaterialUnits;
    using SelroLia.DOCs.References.OptionsUnits;
    using SelroLia.DOCs.References.PlanningCategories;
    using SelroLia.DOCs.References.ProjectManagement;
    using SelroLia.DOCs.References.ProjectResources;
    using SelroLia.DOCs.References.ResourcesUsed;
    using SelroLia.DOCs.References.WorkTime;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Task = System.Threading.Tasks.Task;
    
    public class CollisionsManager : IDisposable 
    {
        /// <summary>
        /// True while a correction method is editing records, so that TryUpdateCollisions does
        /// nothing during the edits; the correction method's finally block runs one update itself
        /// and then clears the flag.
        /// </summary>
        private bool _isUpdateCollisionsLocked;
        /// <summary>
        /// Set when an update was requested while the helper reported records locked; the
        /// lock-changed handler checks it to replay that request.
        /// </summary>
        private bool _updateCollisionsOnIsRuLockedChanged;
        /// <summary>
        /// Callback saved with a deferred request and passed back to UpdateCollisions when the
        /// request is replayed; a later deferred request overwrites it.
        /// </summary>
        private Action _afterCollisionsUpdateAction;
        /// <summary>
        /// Clear and Add take the writer lock and the queries take the reader lock over the three
        /// collections; UpdateCollisions and the scan Task also use the C# lock statement on this
        /// object around the evaluated flag and the token-source swap.
        /// </summary>
        private readonly ReaderWriterLock _lock;
        private readonly ResourcesManager _resourcesManager;
        private readonly ResourceManagerState _state;
        private readonly WorkTimeManagementService _workTimeManagementService;
        private readonly HierarchyLinkIntervalService _hierarchyLinkIntervalService;
        private readonly GroupsService _groupsService;
        private readonly ProjectsService _projectsService;
        private readonly UsedResourceUpdateHelper _usedResourceUpdateHelper;
        private readonly ResourceUsageCalculator _resourceUsageCalculator;
        private readonly UsedResourcesStorage _usedResourcesStorage;
        private readonly ResourcesStorage _resourcesStorage;
        private readonly ResourceUsedResourceRelationStorage _resourceUsedResourceRelationStorage;
        /// <summary>
        /// One entry for every problem detected, in the order Add received them.
        /// </summary>
        private readonly List<ResourceCollision> _ruCollisions;
        /// <summary>
        /// Aggregated view: one entry for each combination of collision type, project id and either
        /// resource id or GroupUsed guid; later matching problems append their record to the
        /// existing entry.
        /// </summary>
        private readonly List<ResourcesCollectionCollision> _collisions;
        /// <summary>
        /// Ids of records that have at least one collision, so ContainsRU can answer without
        /// scanning the collision lists.
        /// </summary>
        private readonly HashSet<int> _ruIds;
        /// <summary>
        /// Static, so LockCollisionsUpdate on any instance suppresses UpdateCollisions on every
        /// instance until some instance unlocks it.
        /// </summary>
        private static bool _lockCollisionsUpdate;
        /// <summary>
        /// Set to false when an update request passes the static lock check, and set back to true
        /// in the scan's finally block.
        /// </summary>
        private bool _collisionsEvaluated;
        /// <summary>
        /// Source of the token for the current scan; each new scan cancels it and replaces it, so
        /// earlier scans stop at their next record check.
        /// </summary>
        private CancellationTokenSource _collisionCTS = new CancellationTokenSource();
        
        internal CollisionsManager(ResourcesManager resourcesManager
            , ResourceManagerState state, WorkTimeManagementService workTimeManagementService
            , HierarchyLinkIntervalService hierarchyLinkIntervalService, GroupsService groupsService
            , ProjectsService projectsService, UsedResourceUpdateHelper usedResourceUpdateHelper
            , ResourceUsageCalculator resourceUsageCalculator, UsedResourcesStorage usedResourcesStorage
            , ResourcesStorage resourcesStorage, ResourceUsedResourceRelationStorage resourceUsedResourceRelationStorage) {
            this._lock = new ReaderWriterLock();
            this._resourcesManager = resourcesManager;
            this._state = state;
            this._workTimeManagementService = workTimeManagementService;
            this._hierarchyLinkIntervalService = hierarchyLinkIntervalService;
            this._groupsService = groupsService;
            this._projectsService = projectsService;
            this._usedResourceUpdateHelper = usedResourceUpdateHelper;
            this._resourceUsageCalculator = resourceUsageCalculator;
            this._usedResourcesStorage = usedResourcesStorage;
            this._resourcesStorage = resourcesStorage;
            this._resourceUsedResourceRelationStorage = resourceUsedResourceRelationStorage;
            this._ruCollisions = new List<ResourceCollision>();
            this._collisions = new List<ResourcesCollectionCollision>();
            this._ruIds = new HashSet<int>();
            // The subscription lets an update deferred because records were locked run once the
            // helper reports they are unlocked.
            this._usedResourceUpdateHelper.IsRuLockedChangedEvent += this._usedResourceUpdateHelper_IsRuLockedChangedEvent;
        }
        
        /// <summary>
        /// Connection and Storage are forwarded from the ResourcesManager and are only used here to
        /// look up planning categories.
        /// </summary>
        private ServerConnection Connection => this._resourcesManager.Connection;
        
        private SelroLia.DOCs.Model.References.ReferencesStorage Storage => this._resourcesManager.Storage;
        
        /// <summary>
        /// Empties all three collections inside one writer lock, so readers see either the old
        /// state or the empty state.
        /// </summary>
        public void Clear() {
            using (WriterLock.Lock(this._lock)) {
                this._ruCollisions.Clear();
                this._collisions.Clear();
                this._ruIds.Clear();
            }
        }
        
        public void LockCollisionsUpdate() {
            _lockCollisionsUpdate = true;
        }
        
        /// <summary>
        /// With forceUpdate the update runs right away with no callback; without it, stored
        /// collisions stay as they are until the next update request.
        /// </summary>
        public void UnlockCollisionsUpdate(bool forceUpdate = false) {
            _lockCollisionsUpdate = false;
            if (forceUpdate) {
                this.UpdateCollisions(null);
            }
        }
        
        public event global::SelroLia.DOCs.Model.ResourcesUsed.ResourcesManager.OnCollissionsEvaluatedEventHandler OnCollissionsEvaluated;
        
        /// <summary>
        /// The handler is copied to a local before the null check, so an unsubscribe between the
        /// check and the call cannot lead to a null invocation.
        /// </summary>
        private void RaiseCollissionsEvaluated() {
            global::SelroLia.DOCs.Model.ResourcesUsed.ResourcesManager.OnCollissionsEvaluatedEventHandler handler = this.OnCollissionsEvaluated;
            if ((handler != null)) {
                handler();
            }
        }
        
        /// <summary>
        /// Возвращает значение, обозначающее, что проверка коллизий выполнена.
        /// </summary>
        /// <value>
        /// Значение \'2false\'3, если проверка коллизий еще не закончилась, иначе- \'2true\'3.
        /// </value>
        public bool CollisionsEvaluated => this._collisionsEvaluated;
        
        /// <summary>
        /// True for a manager started on a project, or on a list with exactly one resource; a null
        /// list counts as zero. With two listed resources and no start project it returns false,
        /// and UpdateCollisions then starts no scan.
        /// </summary>
        private bool IsManagerNotForResourcesList() {
            if ((this._state.StartProject != null)) {
                return true;
            }
            return ((this._state.StartResourcesList?.Count ?? 0) == 1);
        }
        
        /// <summary>
        /// Cancelling first makes a running scan stop at its next record; the collections are then
        /// emptied at once.
        /// </summary>
        internal void StopCollisions() {
            this._collisionCTS.Cancel();
            this.Clear();
        }
        
        /// <summary>
        /// Returns without waiting for the scan; completion is signalled only through
        /// OnCollissionsEvaluated and the callback. The static lock is checked first, then the flag
        /// is reset, then the request is either deferred or a new scan is started.
        /// </summary>
        private void UpdateCollisions(Action doAfterUpdate = null) {
            lock (this._lock) {
                if (_lockCollisionsUpdate) {
                    return;
                }
                this._collisionsEvaluated = false;
            }
            if (this.IsManagerNotForResourcesList()) {
                // While the helper reports records locked, only the deferral is recorded and no
                // scan starts; the callback waits for the lock-changed event.
                if ((this._usedResourceUpdateHelper.IsRuLocked == true)) {
                    this._updateCollisionsOnIsRuLockedChanged = true;
                    this._afterCollisionsUpdateAction = doAfterUpdate;
                    return;
                }
                this._updateCollisionsOnIsRuLockedChanged = false;
                this._afterCollisionsUpdateAction = null;
                System.Threading.CancellationToken token;
                // The old source is cancelled and the new one stored inside the same lock, so the
                // token passed to the scan always comes from the source held in the field.
                lock (this._lock) {
                    this._collisionCTS.Cancel();
                    CancellationTokenSource tokenSource = new CancellationTokenSource();
                    token = tokenSource.Token;
                    this._collisionCTS = tokenSource;
                }
                this.CheckRUForCollisions(token, doAfterUpdate);
            }
        }
        
        /// <summary>
        /// Acts only when a request was deferred and the helper now reports records unlocked;
        /// UpdateCollisions then clears the deferral flag and callback before it starts the scan.
        /// </summary>
        private void _usedResourceUpdateHelper_IsRuLockedChangedEvent() {
            if (this._updateCollisionsOnIsRuLockedChanged == false) {
                return;
            }
            if ((this._usedResourceUpdateHelper.IsRuLocked == false)) {
                this.UpdateCollisions(this._afterCollisionsUpdateAction);
            }
        }
        
        /// <summary>
        /// The token is also passed to StartNew, so a scan cancelled before its Task begins never
        /// runs its body, and in that case neither the flag nor the event is touched.
        /// </summary>
        private void CheckRUForCollisions(System.Threading.CancellationToken token, Action doAfterCheck = null) {
            Task.Factory.StartNew(() => { 
                    try {
                        // Each scan starts from empty collections; results are rebuilt from the
                        // current storage contents.
                        this.Clear();
                        foreach (ResourcesUsedReferenceObject ru in this._usedResourcesStorage.ResourcesUsed) {
                            // Cancellation is checked only between records, so the CheckRu call
                            // that is running finishes first.
                            if (token.IsCancellationRequested) {
                                break;
                            }
                            this.CheckRu(ru);
                        }
                    }
                    catch {
                    }
                    finally {
                        // This block runs after a full pass, a cancelled pass or an exception,
                        // because any exception ends the scan without propagating. It marks
                        // evaluation done, raises the event and then runs the callback, in that
                        // order.
                        lock (this._lock) {
                            this._collisionsEvaluated = true;
                        }
                        this.RaiseCollissionsEvaluated();
                        if ((doAfterCheck != null)) {
                            doAfterCheck();
                        }
                    }
            }, token);
        }
        
        /// <summary>
        /// Runs a fixed set of independent checks on one record, and each failing check calls Add
        /// once. Non-group records with no linked resource are skipped, as are records whose
        /// project is not a ProjectElement. A stale project is reloaded before its dates are read.
        /// </summary>
        private void CheckRu(ResourcesUsedReferenceObject ru) {
            if (((ru.Class.IsGroupUsedResourcesUsedReference == false) 
                        && (this._resourceUsedResourceRelationStorage.GetResourceByRU(ru) == null))) {
                return;
            }
            ProjectElement element = (this._projectsService.GetProjectByRu(ru) as ProjectElement);
            if ((element == null)) {
                return;
            }
            if (element.IsNotActual) {
                element.Reload();
            }
            // Expendable records must have a unit link; a missing one gives UnitNoSet.
            if ((ru is ExpendableResourcesUsedReferenceObject)) {
                if ((ru.UnitLink == null)) {
                    this.Add(new ResourceCollision(element, ru, this._resourcesManager, ResourceCollisionType.UnitNoSet));
                }
            }
            // The calendar check applies only to non-group records that have a work-time manager;
            // a null manager gives no collision.
            if ((ru.Class.IsGroupUsedResourcesUsedReference == false)) {
                WorkTimeManager workTimeManager = this._workTimeManagementService.GetWmbyRu(ru);
                if (((workTimeManager != null) 
                            && workTimeManager.IsEmpty)) {
                    this.Add(new ResourceCollision(element, ru, this._resourcesManager, ResourceCollisionType.CalendarIsEmpty));
                }
            }
            // The checks in this block apply only to non-expendable records whose GroupUsed guid
            // is empty. Group time inclusion is checked first without children, which gives full
            // or partial, and then with children, which gives ChildOutOfGroupTimeInclude.
            NonExpendableResourcesUsedReferenceObject nonExpendableResourcesUsed = (ru as NonExpendableResourcesUsedReferenceObject);
            if (((nonExpendableResourcesUsed != null) 
                        && (nonExpendableResourcesUsed.GroupUsed.GetGuid() == System.Guid.Empty))) {
                if (nonExpendableResourcesUsed.NeedToRecalc(this._resourcesManager)) {
                    this.Add(new ResourceCollision(element, ru, this._resourcesManager, ResourceCollisionType.NeedToRecalc));
                }
                if (this._groupsService.IsOutOfGroupTimeInclude(ru, false)) {
                    this.Add(new ResourceCollision(element, ru, this._resourcesManager, (this._groupsService.IsFullOutOfGroupTimeInclude(ru) ? ResourceCollisionType.OutOfGroupTimeInclude : ResourceCollisionType.PartialOutOfGroupTimeInclude)));
                }
                else if (this._groupsService.IsOutOfGroupTimeInclude(ru, true)) {
                    this.Add(new ResourceCollision(element, ru, this._resourcesManager, ResourceCollisionType.ChildOutOfGroupTimeInclude));
                }
            }
            // Without a project the expected planning space is Guid.Empty, so any non-group record
            // that has a non-empty planning space gets WrongPlanningSpace.
            Guid planningSpaceId = ((element.Project != null) ? element.Project.PlanningSpace.Value : System.Guid.Empty);
            if (((ru.Class.IsGroupUsedResourcesUsedReference == false) 
                        && (ru.PlanningSpace.Value != planningSpaceId))) {
                this.Add(new ResourceCollision(element, ru, this._resourcesManager, ResourceCollisionType.WrongPlanningSpace));
            }
            // A failed group check gives AmbiguousGroup when HasAmbiguousGroup is true and
            // GroupIsNotSet otherwise.
            if ((ru.CheckGroup() == false)) {
                this.Add((ru.HasAmbiguousGroup() ? new ResourceCollision(element, ru, this._resourcesManager, ResourceCollisionType.AmbiguousGroup) : new ResourceCollision(element, ru, this._resourcesManager, ResourceCollisionType.GroupIsNotSet)));
            }
            // The project-time check covers every record that is not of the non-expendable class,
            // plus non-expendable records with an empty GroupUsed guid.
            if (((ru.Class.IsNonExpendableResourcesUsedReference == false) 
                        || ((nonExpendableResourcesUsed != null) 
                        && (nonExpendableResourcesUsed.GroupUsed.GetGuid() == System.Guid.Empty)))) {
                // Actual records are compared only against the actual project dates that are set,
                // so a missing actual end allows any end. Planned records are compared against the
                // planned start and end.
                if ((ru.IsActual == true)) {
                    if ((((element.ActualStartDate.IsEmpty == false) 
                                && (ru.StartDate.Value < element.ActualStartDate.Value)) 
                                || ((element.ActualEndDate.IsEmpty == false) 
                                && (ru.EndDate.Value > element.ActualEndDate.Value)))) {
                        this.Add(new ResourceCollision(element, ru, this._resourcesManager, ResourceCollisionType.OutOfProjectTime));
                    }
                }
                else if (ru.IsPlanned) {
                    if (((ru.StartDate.Value < element.StartDate.Value) 
                                || (ru.EndDate.Value > element.EndDate.Value))) {
                        this.Add(new ResourceCollision(element, ru, this._resourcesManager, ResourceCollisionType.OutOfProjectTime));
                    }
                }
            }
            // All non-expendable-class records of the same project, this record included; both the
            // sequence check and the group check below read this array.
            ResourcesUsedReferenceObject[] resourcesUsed = this._usedResourcesStorage.ResourcesUsed.Where(x => (x.Class.IsExpendableResourcesUsedReference == false) && (this._projectsService.GetProjectIdByRu(x) == element.Id)).ToArray();
            // The sequence check runs only for projects that calculate time by resources, and only
            // for a planned record with a fixed number that is either a standalone non-expendable
            // record or a group record.
            if (((element.Project != null) 
                        && element.Project.CalcTimeByResources)) {
                if ((((nonExpendableResourcesUsed != null) 
                            && (nonExpendableResourcesUsed.GroupUsed.GetGuid() == System.Guid.Empty)) 
                            || ru.Class.IsGroupUsedResourcesUsedReference)) {
                    if ((ru.FixNumber.GetBoolean() 
                                && ru.IsPlanned)) {
                        // The same eligibility rule is applied to the siblings: planned records
                        // with a fixed number that are standalone non-expendable or group records.
                        ResourcesUsedReferenceObject[] actualResourcesUsed = resourcesUsed.Where(x => {
                                NonExpendableResourcesUsedReferenceObject candidate = (x as NonExpendableResourcesUsedReferenceObject);
                                if (((candidate != null) 
                                            && (candidate.GroupUsed.GetGuid() == System.Guid.Empty))) {
                                    if (x.FixNumber.GetBoolean()) {
                                        return x.IsPlanned;
                                    }
                                    { return false; }
                                }
                                if ((x.Class.IsGroupUsedResourcesUsedReference 
                                            && (x.FixNumber.GetBoolean() 
                                            && x.IsPlanned))) {
                                    { return true; }
                                }
                                { return false; }
                            }).ToArray();
                        // The sequence is checked only when the eligible records carry at least
                        // two different Index values. Indexes 1 and 1 skip the check; indexes 1
                        // and 3 run it.
                        ResourcesUsedReferenceObject firstResourceUsed = actualResourcesUsed.FirstOrDefault();
                        if ((firstResourceUsed != null)) {
                            int firstIndex = firstResourceUsed.Index.Value;
                            if (actualResourcesUsed.Any(x => (x.Index.Value != firstIndex))) {
                                this.CheckRuSequence(ru, actualResourcesUsed, element);
                            }
                        }
                    }
                }
            }
            GroupUsedResourcesUsedReferenceObject groupUsedRu = (ru as GroupUsedResourcesUsedReferenceObject);
            if ((groupUsedRu != null)) {
                Guid groupUsedRuGuid = groupUsedRu.GroupUsed.GetGuid();
                List<NonExpendableResourcesUsedReferenceObject> groupUsedRUs = resourcesUsed.OfType<NonExpendableResourcesUsedReferenceObject>().Where(x => (x.GroupUsed.Value == groupUsedRuGuid)).ToList();
                if (groupUsedRUs.Any()) {
                    this.CheckGroupUsedRu(groupUsedRu, groupUsedRUs, element);
                }
            }
        }
        
        /// <summary>
        /// Groups the eligible records by Index in ascending order and finds the nearest group
        /// above and below this record's index. When no such group exists, the tuple keeps its
        /// default of (0, null).
        /// </summary>
        private void CheckRuSequence(ResourcesUsedReferenceObject ru, ResourcesUsedReferenceObject[] resourcesUsed, ProjectElement element) {
            var ruGroups = resourcesUsed.GroupBy(x => x.Index.Value).OrderBy(x => x.Key).Select(x => (x.Key, x.ToArray())).ToArray();
            int currentRuIndex = ru.Index.Value;
            (int, ResourcesUsedReferenceObject[]) next = ruGroups.FirstOrDefault(x => (x.Item1 > currentRuIndex));
            (int, ResourcesUsedReferenceObject[]) previous = ruGroups.LastOrDefault(x => (x.Item1 < currentRuIndex));
            // The index and array of the next group are read so the default tuple, 0 and null, can
            // be told apart from a real group.
            int ordinal = next.Item1;
            ResourcesUsedReferenceObject[] subset = next.Item2;
            if (((ordinal != 0) 
                        || (subset != null))) {
                subset = next.Item2;
                ordinal = 0;
                while ((ordinal < subset.Length)) {
                    ResourcesUsedReferenceObject other = subset[ordinal];
                    // Each record in the next index group that starts before this record ends
                    // gives one ViolatedDatesInSequence collision that names both records.
                    if ((other.StartDate.Value < ru.EndDate.Value)) {
                        this.Add(new ResourceCollision(element, ru, other, this._resourcesManager, ResourceCollisionType.ViolatedDatesInSequence));
                    }
                    ordinal = (ordinal + 1);
                }
                // A gap above gives MissingNumbersInSequence; for example, index 2 followed by
                // index 4 makes 4 greater than 3.
                if ((next.Item1 > (currentRuIndex + 1))) {
                    this.Add(new ResourceCollision(element, ru, this._resourcesManager, ResourceCollisionType.MissingNumbersInSequence));
                }
            }
            ordinal = previous.Item1;
            subset = previous.Item2;
            // No lower group means there is nothing more to check.
            if (((ordinal == 0) 
                        && (subset == null))) {
                return;
            }
            // A gap below gives another MissingNumbersInSequence, so a record with gaps on both
            // sides gets two. For example, index 3 with a previous index of 1 makes 1 less than 2.
            if ((previous.Item1 < (currentRuIndex - 1))) {
                this.Add(new ResourceCollision(element, ru, this._resourcesManager, ResourceCollisionType.MissingNumbersInSequence));
            }
        }
        
        /// <summary>
        /// Groups the member records of a group record by their resource's class and ignores
        /// members that have no resource. With two or more classes, each class that has an
        /// incompatible first-level class among the others adds one
        /// NonExpendableResourceDifferentTypesInGroupUsed collision for the group record. A null
        /// first-level class on either side counts as compatible. Classes are compatible when their
        /// first-level classes are the same or the current one is a base of the other.
        /// </summary>
        private void CheckGroupUsedRu(GroupUsedResourcesUsedReferenceObject groupUsedRu, List<NonExpendableResourcesUsedReferenceObject> ruCollection, ProjectElement element) {
            ValueTuple<ProjectResourcesType, NonExpendableResourcesUsedReferenceObject[]>[] createdTypesGroups = ((from x in ruCollection where (x.Resource != null) select x).GroupBy(x => x.Resource.Class)).Select(x => ValueTuple.Create(x.Key, x.ToArray())).ToArray();
            if (createdTypesGroups.Length > 1) {
                foreach (ValueTuple<ProjectResourcesType, NonExpendableResourcesUsedReferenceObject[]> classGroup in createdTypesGroups) {
                    ProjectResourcesType currentType = classGroup.Item1;
                    ClassObject currentTypeBaseClass = this.GetFirstLevelClassObject(currentType);
                    if (createdTypesGroups.Where(x => (x.Item1 != currentType)).Any(x => {
                                ClassObject candidateClass = this.GetFirstLevelClassObject(x.Item1);
                                if (((candidateClass == null) 
                                            || (currentTypeBaseClass == null))) {
                                    return false;
                                }
                                return ((currentTypeBaseClass.Guid != candidateClass.Guid) 
                                            && (currentTypeBaseClass.IsBaseClassFor(candidateClass) == false));
                            })) {
                        this.Add(new ResourceCollision(element, groupUsedRu, this._resourcesManager, ResourceCollisionType.NonExpendableResourceDifferentTypesInGroupUsed));
                    }
                }
            }
        }
        
        /// <summary>
        /// Walks up the base chain and stops at the class whose base has no base of its own, that
        /// is, the child of the root. For a root R with A based on R and B based on A, B and A both
        /// return A, and R returns null.
        /// </summary>
        private ClassObject GetFirstLevelClassObject(ClassObject currentClassObject) {
            ClassObject candidateClassObject = currentClassObject;
            if ((candidateClassObject.Base == null)) {
                { return null; }
            }
            while (!((candidateClassObject.Base == null) 
                        || (candidateClassObject.Base.Base == null))) {
                candidateClassObject = candidateClassObject.Base;
            }
            { return candidateClassObject; }
        }
        
        /// <summary>
        /// Records with no ResourceUsed and collisions with no Master are ignored. Otherwise the
        /// record id is noted, the collision joins the flat list, and it is merged into a matching
        /// aggregate or starts a new one.
        /// </summary>
        public void Add(ResourceCollision resourceCollision) {
            ResourcesUsedReferenceObject ru = resourceCollision.ResourceUsed;
            if ((ru == null)) {
                return;
            }
            using (WriterLock.Lock(this._lock)) {
                ProjectElement element = resourceCollision.Master;
                if ((element == null)) {
                    return;
                }
                if ((this._ruIds.Contains(ru.SystemFields.Id) == false)) {
                    this._ruIds.Add(ru.SystemFields.Id);
                }
                this._ruCollisions.Add(resourceCollision);
                int projectId = element.SystemFields.Id;
                ResourceCollisionType type = resourceCollision.ResourceCollisionType;
                ResourcesCollectionCollision rcc = null;
                GroupUsedResourcesUsedReferenceObject groupUsedRu = (ru as GroupUsedResourcesUsedReferenceObject);
                // Group records are aggregated by their GroupUsed guid, which GetCollisionsByGuid
                // matches. All other records are aggregated by the resource id from the relation
                // storage, which GetCollisionsById matches.
                if ((groupUsedRu != null)) {
                    Guid groupUsedGuid = groupUsedRu.GroupUsed.GetGuid();
                    rcc = this._collisions.FirstOrDefault(c => (((c.ResourceCollisionType == type) 
                                    && (c.GroupUsedGuid == groupUsedGuid)) 
                                    && (c.ProjectId == projectId)));
                }
                else {
                    int resourceId = this._resourceUsedResourceRelationStorage.GetResourceIdByRU(ru);
                    rcc = this._collisions.FirstOrDefault(c => (((c.ResourceCollisionType == type) 
                                    && (c.ResourceId == resourceId)) 
                                    && (c.ProjectId == projectId)));
                }
                if ((rcc == null)) {
                    this._collisions.Add(new ResourcesCollectionCollision(resourceCollision, this._resourcesManager));
                }
                else {
                    rcc.AddRU(ru);
                }
            }
        }
        
        /// <summary>
        /// True when any record in the list has a collision; an empty list gives false.
        /// </summary>
        public bool ContainsRU(List<ResourcesUsedReferenceObject> resourcesUsed) {
            using (ReaderLock.Lock(this._lock)) {
                return resourcesUsed.Any(ru => this._ruIds.Contains(ru.SystemFields.Id));
            }
        }
        
        public bool ContainsRU(ResourcesUsedReferenceObject resourceUsed) {
            using (ReaderLock.Lock(this._lock)) {
                return this._ruIds.Contains(resourceUsed.SystemFields.Id);
            }
        }
        
        /// <summary>
        /// A null project gives a new empty list. Distinct removes repeated aggregates using the
        /// element type's equality.
        /// </summary>
        public List<ResourcesCollectionCollision> GetCollisions(ProjectElement project) {
            if ((project == null)) {
                { return new List<ResourcesCollectionCollision>(); }
            }
            int projectId = project.SystemFields.Id;
            using (ReaderLock.Lock(this._lock)) {
                { return this._collisions.Where(c => (c.ProjectId == projectId)).Distinct().ToList(); }
            }
        }
        
        /// <summary>
        /// A null project or resource gives an empty list; otherwise the lookup goes through the
        /// ids.
        /// </summary>
        public List<ResourcesCollectionCollision> GetCollisions(ProjectElement project, ProjectResourcesReferenceObject resource) {
            if (((project == null) 
                        || (resource == null))) {
                { return new List<ResourcesCollectionCollision>(); }
            }
            int projectId = project.SystemFields.Id;
            int resourceId = resource.SystemFields.Id;
            return this.GetCollisionsById(projectId, resourceId);
        }
        
        public List<ResourcesCollectionCollision> GetCollisionsById(int projectId, int resourceId) {
            using (ReaderLock.Lock(this._lock)) {
                return this._collisions.Where(c => ((c.ProjectId == projectId) 
                                && (c.ResourceId == resourceId))).Distinct().ToList();
            }
        }
        
        /// <summary>
        /// Matches only aggregates that were built from group records, whose key is the GroupUsed
        /// guid.
        /// </summary>
        public List<ResourcesCollectionCollision> GetCollisionsByGuid(int projectId, System.Guid resourceGuid) {
            using (ReaderLock.Lock(this._lock)) {
                return this._collisions.Where(c => ((c.ProjectId == projectId) 
                                && (c.GroupUsedGuid == resourceGuid))).Distinct().ToList();
            }
        }
        
        /// <summary>
        /// The id set is built before taking the lock. An aggregate is returned when any record it
        /// holds is in the given list.
        /// </summary>
        public List<ResourcesCollectionCollision> GetCollisions(List<ResourcesUsedReferenceObject> resourcesUsed) {
            HashSet<int> ruIds = new HashSet<int>(resourcesUsed.Select(ru => ru.SystemFields.Id));
            using (ReaderLock.Lock(this._lock)) {
                return this._collisions.Where(c => c.ResourcesUsed.Any(ru => ruIds.Contains(ru.SystemFields.Id))).Distinct().ToList();
            }
        }
        
        public List<ResourcesCollectionCollision> GetCollisions(ResourcesUsedReferenceObject resourceUsed) {
            int ruId = resourceUsed.SystemFields.Id;
            using (ReaderLock.Lock(this._lock)) {
                return this._collisions.Where(c => c.ResourcesUsed.Any(ru => (ru.SystemFields.Id == ruId))).Distinct().ToList();
            }
        }
        
        /// <summary>
        /// Skipped while a correction method runs; those methods call UpdateCollisions directly in
        /// their finally block, which bypasses this check.
        /// </summary>
        internal void TryUpdateCollisions(Action doAfterUpdate = null) {
            if ((this._isUpdateCollisionsLocked == false)) {
                this.UpdateCollisions(doAfterUpdate);
            }
        }
        
        /// <summary>
        /// Fixes planned records of one resource in a project that lie outside the project's
        /// planned dates. If there are none, or all of them fit, the work passes to the
        /// actual-record correction. Otherwise the records are shifted when their working span fits
        /// in the project's working span. If it does not fit, they are merged into one record
        /// covering the whole project, after ask agrees or when ask is null.
        /// </summary>
        internal void CorrectResourceUsingInProject(int resourceId, int projectId, Func<bool> ask) {
            ProjectResourcesReferenceObject resource = this._resourcesStorage.GetResourceById(resourceId);
            if ((resource == null)) {
                return;
            }
            ProjectElement project = (this._projectsService.GetProjectById(projectId) as ProjectElement);
            if ((project == null)) {
                return;
            }
            List<ResourcesUsedReferenceObject> resourcesUsed = this._projectsService.GetRUbyProject(project).Where(ru => (this._resourceUsedResourceRelationStorage.GetResourceIdByRU(ru) == resourceId) && ru.IsPlanned).ToList();
            if (!resourcesUsed.Any()) {
                this.CorrectActualResourceUsingInProject(resourceId, projectId, ask);
                return;
            }
            // The usage span runs from the earliest start to the latest end across the records;
            // records from 3 to 5 and from 8 to 10 give a span from 3 to 10.
            DateTime usingStart = resourcesUsed.Select(ru => ru.StartDate.Value).Min();
            DateTime usingEnd = resourcesUsed.Select(ru => ru.EndDate.Value).Max();
            DateTime projectStart = project.StartDate.Value;
            DateTime projectEnd = project.EndDate.Value;
            if (((usingStart >= projectStart) 
                        && (usingEnd <= projectEnd))) {
                this.CorrectActualResourceUsingInProject(resourceId, projectId, ask);
                return;
            }
            // Durations use the resource's own calendar for non-expendable resources and the
            // project's calendar otherwise.
            WorkTimeManager wm = ((resource is NonExpendableResourcesReferenceObject) ? this._workTimeManagementService.GetWmByResource(resource) : this._workTimeManagementService.GetWmByProject(project));
            try {
                // The flag is set before any edits, so changes made here do not start scans
                // through TryUpdateCollisions; the finally block runs exactly one update even if
                // ask declines or an edit throws.
                this._isUpdateCollisionsLocked = true;
                if ((wm.CalcTaskDuration(usingStart, usingEnd) <= wm.CalcTaskDuration(projectStart, projectEnd))) {
                    this.MoveRUToProjectStart(resourcesUsed, usingStart, projectStart, wm);
                }
                else {
                    if (((ask != null) 
                                && (ask() == false))) {
                        return;
                    }
                    PlanningCategory category = PlanningCategoriesHelper.GetPlanCategory(this.Connection, this.Storage);
                    this.ChangeRUsWithOne(resource, project, resourcesUsed, projectStart, projectEnd, category);
                }
            }
            finally {
                this.UpdateCollisions();
                this._isUpdateCollisionsLocked = false;
            }
        }
        
        /// <summary>
        /// Replaces several records with one record that spans start to end, using the given
        /// category, and then deletes the originals. Callers pass a non-empty list, because First
        /// supplies the reference the new record is created in. A stale original is looked up again
        /// by id, and one that is not found is skipped.
        /// </summary>
        private void ChangeRUsWithOne(ProjectResourcesReferenceObject resource, ProjectElement project, List<ResourcesUsedReferenceObject> resourcesUsed, DateTime start, DateTime end, PlanningCategory category) {
            NonExpendableResourcesReferenceObject nonExpendableResource = (resource as NonExpendableResourcesReferenceObject);
            if ((nonExpendableResource != null)) {
                // For non-expendable resources the new amount is the plain sum of Number. The
                // group is taken from the resource's actual group for the new span, and the
                // GroupUsed guid of the first original that has one is copied over.
                double sumUsageValue = resourcesUsed.Select(ru => ru.Number.Value).Sum();
                ProjectResourcesReferenceObject group = nonExpendableResource.GetActualGroup(start, end);
                ReferenceObject newRU = NonExpendableResourcesUsedReferenceObject.CreateNewResourcesUsedObject(resourcesUsed.First().Reference, project, resource, group, start, end, sumUsageValue, 0, category);
                NonExpendableResourcesUsedReferenceObject groupUsedRU = resourcesUsed.OfType<NonExpendableResourcesUsedReferenceObject>().FirstOrDefault(x => (x.GroupUsed.Value != System.Guid.Empty));
                if ((groupUsedRU != null)) {
                    (newRU as NonExpendableResourcesUsedReferenceObject)?.SetGroupUsedGuid(groupUsedRU.GroupUsed.Value);
                }
                NonExpendableResourcesUsedReferenceObject newRo = (newRU as NonExpendableResourcesUsedReferenceObject);
                if ((newRo == null)) {
                    // This throws before EndChanges and before any original is deleted, so the
                    // originals stay in place.
                    throw new InvalidOperationException("newObject is not NonExpendable!");
                }
                newRo.RecalcUtilisation(true);
                newRU.EndChanges();
                this._usedResourceUpdateHelper.AddRU(newRo, false);
            }
            else {
                // For expendable resources quantities are summed in base units and the new record
                // uses the base unit of the resource's commodity unit, or null when the unit link
                // is not a commodity unit.
                double sumUsageValue = resourcesUsed.OfType<ExpendableResourcesUsedReferenceObject>().Select(ru => ru.NumberInBaseUnit).Sum();
                CommodityMaterialUnitsReferenceObject commodityMaterialUnitsParameter = (resource.UnitsLink as CommodityMaterialUnitsReferenceObject);
                OptionsUnitsReferenceObject baseUnitOMU = ((commodityMaterialUnitsParameter != null) ? commodityMaterialUnitsParameter.GetBaseUnit() : null);
                ReferenceObject newRU = ExpendableResourcesUsedReferenceObject.CreateNewResourcesUsedObject(resourcesUsed.First().Reference, project, resource, baseUnitOMU, start, end, sumUsageValue, category);
                newRU.EndChanges();
                this._usedResourceUpdateHelper.AddRU((newRU as ResourcesUsedReferenceObject), false);
            }
            foreach (ResourcesUsedReferenceObject ru in resourcesUsed) {
                ResourcesUsedReferenceObject newRu = (ru.IsNotActual ? ru.Reference.Find(ru.SystemFields.Id) : ru);
                if ((newRu != null)) {
                    newRu.Delete();
                    this._usedResourceUpdateHelper.DeleteRU(newRu.SystemFields.Id, false);
                }
            }
        }
        
        /// <summary>
        /// Keeps the working-time offsets between records while moving the whole set to the project
        /// start. Each record's new start is the project start plus the working time from the
        /// earliest usage start to that record's start. If the calendar puts that instant exactly
        /// at a workday end, the start moves on to the next workday start so a record does not
        /// begin at closing time.
        /// </summary>
        private void MoveRUToProjectStart(List<ResourcesUsedReferenceObject> resourcesUsed, DateTime ruStart, DateTime projectStart, WorkTimeManager workTimeManager) {
            foreach (ResourcesUsedReferenceObject ru in resourcesUsed.OrderBy(ru => ru.StartDate.Value)) {
                ResourcesUsedReferenceObject otherRu = (ru.IsNotActual ? ru.Reference.Find(ru.SystemFields.Id) : ru);
                if ((otherRu != null)) {
                    ru.SetResourcesManager(this._resourcesManager);
                    System.TimeSpan difference = workTimeManager.CalcTaskDuration(ruStart, otherRu.StartDate.Value);
                    DateTime newRuEnd = workTimeManager.CalcTaskEndTime(projectStart, difference);
                    if ((workTimeManager.GetWorkDayEnd(newRuEnd) == newRuEnd)) {
                        newRuEnd = workTimeManager.GetNextWorkDayStart(newRuEnd);
                    }
                    otherRu.MoveStartToDate(newRuEnd);
                }
            }
        }
        
        /// <summary>
        /// Works like the planned correction but uses actual records and the project's actual
        /// dates, with plan replaced by the actual category when merging. An unset actual end,
        /// DateTime.MinValue, counts as open, so only the start must fit.
        /// </summary>
        private void CorrectActualResourceUsingInProject(int resourceId, int projectId, Func<bool> ask) {
            ProjectResourcesReferenceObject resource = this._resourcesStorage.GetResourceById(resourceId);
            if ((resource == null)) {
                return;
            }
            ProjectElement project = (this._projectsService.GetProjectById(projectId) as ProjectElement);
            if ((project == null)) {
                return;
            }
            List<ResourcesUsedReferenceObject> resourcesUsed = this._projectsService.GetRUbyProject(project).Where(ru => (this._resourceUsedResourceRelationStorage.GetResourceIdByRU(ru) == resourceId) && ru.IsActual).ToList();
            if (!resourcesUsed.Any()) {
                return;
            }
            DateTime usingStart = resourcesUsed.Select(ru => ru.StartDate.Value).Min();
            DateTime usingEnd = resourcesUsed.Select(ru => ru.EndDate.Value).Max();
            DateTime projectStart = project.ActualStartDate.Value;
            DateTime projectEnd = project.ActualEndDate.Value;
            if (((usingStart >= projectStart) 
                        && ((usingEnd <= projectEnd) 
                        || (projectEnd == System.DateTime.MinValue)))) {
                return;
            }
            WorkTimeManager wm = ((resource is NonExpendableResourcesReferenceObject) ? this._workTimeManagementService.GetWmByResource(resource) : this._workTimeManagementService.GetWmByProject(project));
            // With an open actual end, the end is built as the actual start plus the usage span's
            // working duration, so the project span has the same working length as the usage span
            // for the comparison below.
            if ((projectEnd == System.DateTime.MinValue)) {
                System.TimeSpan difference = wm.CalcTaskDuration(usingStart, usingEnd);
                projectEnd = wm.CalcTaskEndTime(projectStart, difference);
            }
            try {
                this._isUpdateCollisionsLocked = true;
                if ((wm.CalcTaskDuration(usingStart, usingEnd) <= wm.CalcTaskDuration(projectStart, projectEnd))) {
                    this.MoveRUToProjectStart(resourcesUsed, usingStart, projectStart, wm);
                }
                else {
                    if (((ask != null) 
                                && (ask() == false))) {
                        return;
                    }
                    PlanningCategory category = PlanningCategoriesHelper.GetActualCategory(this.Connection, this.Storage);
                    this.ChangeRUsWithOne(resource, project, resourcesUsed, projectStart, projectEnd, category);
                }
            }
            finally {
                this.UpdateCollisions();
                this._isUpdateCollisionsLocked = false;
            }
        }
        
        /// <summary>
        /// For each record with both a resource and a group, moves the usage onto the group and
        /// links the first parent of the group whose time include covers the record's dates. Number
        /// is saved before the changes and written back after them, so it keeps its original value.
        /// </summary>
        internal void DeclarifyResourceUsing(List<ResourcesUsedReferenceObject> resourcesUsed) {
            foreach (ResourcesUsedReferenceObject ru in resourcesUsed) {
                ProjectResourcesReferenceObject resource = this._resourceUsedResourceRelationStorage.GetResourceByRU(ru);
                ProjectResourcesReferenceObject group = this._groupsService.GetGroupByRU(ru);
                if (((resource != null) 
                            && (group != null))) {
                    ProjectResourcesReferenceObject groupMatchedTimeInclude = this.GetGroupMatchedTimeInclude(group, ru.StartDate.Value, ru.EndDate.Value);
                    double value = ru.Number.Value;
                    ru.BeginChanges(true);
                    ru.Resource = group;
                    ru.ResourceGroupLink = groupMatchedTimeInclude;
                    ru.Number.Value = value;
                    ru.EndChanges();
                }
            }
        }
        
        /// <summary>
        /// Returns the first parent of the given resource that is not out of its time include for
        /// the period, or null when there are no parents or none match.
        /// </summary>
        private ProjectResourcesReferenceObject GetGroupMatchedTimeInclude(ProjectResourcesReferenceObject resource, DateTime start, DateTime end) {
            return resource.Parents.OfType<ProjectResourcesReferenceObject>().FirstOrDefault(g => (this._groupsService.IsOutOfGroupTimeInclude(resource, g, start, end, false) == false));
        }
        
        /// <summary>
        /// Keeps a record only inside the period in which its resource belongs to the group, and
        /// moves the parts outside that period to new group records. The amount is split in
        /// proportion to the resource's work time. Records need non-zero work time, a known link
        /// interval and an overlap with it; others are left as they are.
        /// </summary>
        internal void DeclarifyResourceUsingWithSpliting(List<ResourcesUsedReferenceObject> resourcesUsed) {
            foreach (ResourcesUsedReferenceObject ru in resourcesUsed) {
                ProjectResourcesReferenceObject resource = this._resourceUsedResourceRelationStorage.GetResourceByRU(ru);
                ProjectResourcesReferenceObject group = this._groupsService.GetGroupByRU(ru);
                if (((resource != null) 
                            && (group != null))) {
                    double oldValue = ru.Number.Value;
                    double oldWorkTime = this._resourceUsageCalculator.CalcWorkTime(resource, ru.StartDate.Value, ru.EndDate.Value, CancellationToken.None);
                    double newValue = oldValue;
                    DateTime declarifiedStart;
                    DateTime declarifiedEnd;
                    if ((((oldWorkTime >= double.Epsilon) 
                                && this._hierarchyLinkIntervalService.GetHierarchyLinkInterval(group, resource, out declarifiedStart, out declarifiedEnd)) 
                                && ((declarifiedEnd >= ru.StartDate.Value) 
                                && (declarifiedStart <= ru.EndDate.Value)))) {
                        ru.BeginChanges(true);
                        // Example: 10 units over 10 work hours with the interval starting after 2
                        // of them gives a first piece of 10*2/10 = 2 units, and the record keeps 8
                        // units from the interval start. The work time is measured before the
                        // start is moved.
                        if ((declarifiedStart > ru.StartDate.Value)) {
                            // Первый фрагмент на один из диапазонов, в которые расширяется ресурс вследствии вложения в группу(ы).
                            double firstValue = ((oldValue * this._resourceUsageCalculator.CalcWorkTime(resource, ru.StartDate.Value, declarifiedStart, CancellationToken.None)) 
                                        / oldWorkTime);
                            // A piece at or below epsilon creates no new record, but the dates are
                            // still trimmed.
                            if ((firstValue > double.Epsilon)) {
                                this.CreateDeclarifiedRU(ru, firstValue, ru.StartDate.Value, declarifiedStart);
                                newValue = (newValue - firstValue);
                                ru.Number.Value = newValue;
                            }
                            ru.StartDate.Value = declarifiedStart;
                        }
                        // The second fraction also uses the original amount and total work time,
                        // so both pieces are proportional to the record as it was before any
                        // split; their amounts are taken off the running remainder.
                        if ((declarifiedEnd < ru.EndDate.Value)) {
                            // Второй фрагмент на один из диапазонов, в которые расширяется ресурс вследствии вложения в группу(ы).
                            double secondValue = ((oldValue * this._resourceUsageCalculator.CalcWorkTime(resource, declarifiedEnd, ru.EndDate.Value, CancellationToken.None)) 
                                        / oldWorkTime);
                            if ((secondValue > double.Epsilon)) {
                                this.CreateDeclarifiedRU(ru, secondValue, declarifiedEnd, ru.EndDate.Value);
                                newValue = (newValue - secondValue);
                                ru.Number.Value = newValue;
                            }
                            ru.EndDate.Value = declarifiedEnd;
                        }
                        NonExpendableResourcesUsedReferenceObject nonExpendableRu = (ru as NonExpendableResourcesUsedReferenceObject);
                        if ((null != nonExpendableRu)) {
                            nonExpendableRu.CorrectStartEndTime();
                        }
                        ru.EndChanges();
                    }
                }
            }
        }
        
        /// <summary>
        /// Creates a planned-category record for the record's group over the given piece of time,
        /// linked to the parent group whose time include fits that piece. Expendable records and
        /// records without a group produce nothing. The source's GroupUsed guid is copied; then
        /// times are corrected, utilisation is recalculated, and the record is saved and registered
        /// with the helper.
        /// </summary>
        private void CreateDeclarifiedRU(ResourcesUsedReferenceObject ru, double value, DateTime start, DateTime end) {
            if ((ru is ExpendableResourcesUsedReferenceObject)) {
                return;
            }
            ProjectResourcesReferenceObject group = this._groupsService.GetGroupByRU(ru);
            if ((group == null)) {
                return;
            }
            PlanningCategory defcategory = PlanningCategoriesHelper.GetPlanCategory(this.Connection, this.Storage);
            NonExpendableResourcesUsedReferenceObject declarifiedRu = (NonExpendableResourcesUsedReferenceObject.CreateNewResourcesUsedObject(ru.Reference, this._projectsService.GetProjectByRu(ru), group, this.GetGroupMatchedTimeInclude(group, start, end), start, end, value, 0, defcategory) as NonExpendableResourcesUsedReferenceObject);
            if ((declarifiedRu == null)) {
                return;
            }
            NonExpendableResourcesUsedReferenceObject nonExpendableResourcesUsed = (ru as NonExpendableResourcesUsedReferenceObject);
            if (((nonExpendableResourcesUsed != null) 
                        && (nonExpendableResourcesUsed.GroupUsed.Value != System.Guid.Empty))) {
                declarifiedRu.SetGroupUsedGuid(nonExpendableResourcesUsed.GroupUsed.Value);
            }
            declarifiedRu.SetResourcesManager(this._resourcesManager);
            declarifiedRu.CorrectStartEndTime();
            declarifiedRu.RecalcUtilisation(false);
            declarifiedRu.EndChanges();
            this._usedResourceUpdateHelper.AddRU(declarifiedRu, false);
        }
        
        /// <summary>
        /// Clips each record's dates to the period in which its resource belongs to the group,
        /// without creating new records. Number is written back after the date changes, so it keeps
        /// the saved value. Records with no interval or no overlap are left untouched.
        /// </summary>
        internal void TrimResourceUsedByGroupTimeInclude(List<ResourcesUsedReferenceObject> resourcesUsed) {
            foreach (ResourcesUsedReferenceObject ru in resourcesUsed) {
                ProjectResourcesReferenceObject resource = this._resourceUsedResourceRelationStorage.GetResourceByRU(ru);
                ProjectResourcesReferenceObject group = this._groupsService.GetGroupByRU(ru);
                if (((resource != null) 
                            && (group != null))) {
                    double value = ru.Number.Value;
                    DateTime hierarchyLinkIntervalStart;
                    DateTime hierarchyLinkIntervalEnd;
                    if ((this._hierarchyLinkIntervalService.GetHierarchyLinkInterval(group, resource, out hierarchyLinkIntervalStart, out hierarchyLinkIntervalEnd) 
                                && ((hierarchyLinkIntervalEnd >= ru.StartDate.Value) 
                                && (hierarchyLinkIntervalStart <= ru.EndDate.Value)))) {
                        ru.BeginChanges(true);
                        if ((hierarchyLinkIntervalStart > ru.StartDate.Value)) {
                            ru.StartDate.Value = hierarchyLinkIntervalStart;
                        }
                        if ((hierarchyLinkIntervalEnd < ru.EndDate.Value)) {
                            ru.EndDate.Value = hierarchyLinkIntervalEnd;
                        }
                        ru.Number.Value = value;
                        NonExpendableResourcesUsedReferenceObject nonExpendableRu = (ru as NonExpendableResourcesUsedReferenceObject);
                        if ((null != nonExpendableRu)) {
                            nonExpendableRu.CorrectStartEndTime();
                        }
                        ru.EndChanges();
                    }
                }
            }
        }
        
        /// <summary>
        /// Disposes only the token source held at this moment.
        /// </summary>
        public void Dispose() {
            this._collisionCTS?.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
