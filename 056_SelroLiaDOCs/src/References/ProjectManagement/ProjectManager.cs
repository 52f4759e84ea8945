/*
 * Coordinates a set of loaded project-management projects: it keeps the registered projects and
 * the owner projects, and builds dependency, comply and collision services that all share one
 * dependency collection. Reload refreshes the dependencies, loads the children, linked objects and
 * parents of the registered projects, and reloads them. It then rebuilds the control-point cache
 * and clears the workload, access and predefined-resource caches before raising ReloadCompleted.
 * Summary workloads are computed lazily and cached until Reload, a parent change or a deletion
 * discards them. ProjectsWorkloadsCollection sums plan and actual workloads bottom-up over an
 * element tree and keeps both sums by element id.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.ProjectManagement;
using SelroLia.DOCs.Model.ProjectManagement.Collisions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.ResourcesUsed;
using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.Model.Undo;
using SelroLia.DOCs.References.Dependencies;
using SelroLia.DOCs.References.StyleSets;
using SelroLia.DOCs.Utils;

namespace SelroLia.DOCs.References.ProjectManagement
{
    public class ProjectManager
    {
        #region Fields
        /// <summary>
        /// Every registered project, starting with the constructor's project. RegisterProject keeps
        /// it free of duplicate Guids, and DependencyService receives this same list instance.
        /// </summary>
        private List<Project> _projects;
        
        /// <summary>
        /// Owner projects, also kept free of duplicate Guids. Each owner is also registered in
        /// _projects, and because entries are only ever added, the first one stays the
        /// constructor's project that Project returns.
        /// </summary>
        private List<Project> _owners;

        /// <summary>
        /// Created once and passed to DependencyService, ComplyService and CollisionService, so all
        /// three work on the same dependency data.
        /// </summary>
        private DependenciesCollection _dependencies;

        private ProjectsAccessesCollection _accesses;

        private UndoManager _undoManager;

        /// <summary>
        /// True while ExecuteAccessFreeAction runs its action. While it is set, IsAccessEnabled is
        /// false and every access query returns Unlimited.
        /// </summary>
        private bool _disableAccess;

        private StyleSetObject _style;

        /// <summary>
        /// Lazily built cache that sums the resource workload fields; null means it is rebuilt on
        /// the next request.
        /// </summary>
        private ProjectsWorkloadsCollection _resourcesSummaryWorkloadCollection;

        /// <summary>
        /// Lazily built cache that sums the elements' own Workload and ActualWorkLoad values; null
        /// means it is rebuilt on the next request.
        /// </summary>
        private ProjectsWorkloadsCollection _summaryWorkloadCollection;
        #endregion

        #region Events
        /// <summary>
        /// Raised by Reload before any loading starts, after IsReloading has been set to true.
        /// </summary>
        public event EventHandler ReloadStarted;

        /// <summary>
        /// Raised at the end of Reload after the caches have been reset, with IsReloading already
        /// false.
        /// </summary>
        public event EventHandler ReloadCompleted;

        public delegate void ResourcesChangedEventHandler();

        /// <summary>
        /// Raised only when RaiseOnResourcesChanged is called.
        /// </summary>
        public event ResourcesChangedEventHandler OnResourcesChanged;

        public delegate void OnChartStyleChangedEventHandler(StyleSetObject styleSet);

        /// <summary>
        /// Raised by the Style setter with the new style set, and only when the assigned value
        /// differs from the current one.
        /// </summary>
        public event OnChartStyleChangedEventHandler OnStyleSetChanged;
        #endregion

        #region .ctor
        /// <summary>
        /// Order matters here. The shared dependency collection and both project lists are set up
        /// before DependencyService takes them, and the project's child tree is loaded before the
        /// control-point cache is filled from _projects.
        /// </summary>
        internal ProjectManager(Project project)
        {
            _dependencies = new DependenciesCollection();
            
            _projects = new List<Project> { project };
            _owners = new List<Project> { project };
            
            // DependencyService gets the live _projects list, so projects registered later are
            // visible to it without another call.
            this.DependencyService = new DependencyService(this, _dependencies, project, _projects);

            ProjectManagementReference reference = project.Reference;

            // Читаем дерево объектов - нужно для того, чтобы параметры в объектах правильно считывались
            LoadProjectsRelationTree(reference);

            // Access rights are tracked for the user of the reference's connection.
            _accesses = new ProjectsAccessesCollection(reference.Connection.ClientView.GetUser());

            this.ControlPointManager = new ControlPointManager(reference);
            // заполнение кэша контрольных точек (загрузка иерархии и контрольных точек всех проектов)
            this.ControlPointManager.FillCache(_projects);

            this.ComplyService = new ComplyService(this, _dependencies);
            this.CollisionService = new CollisionService(this, _dependencies);

            // The predefined-resources service is first registered for this manager and then
            // looked up by this.Project, which at this point is the constructor's project.
            PredefinedResourcesServiceFactory.AddPredefinedResourcesService(this);
            this.PredefinedResourcesService = PredefinedResourcesServiceFactory.GetPredefinedResourcesService(this.Project);
        }
        #endregion

        #region Simulation
        /// <summary>
        /// Returns the reloaded elements, each Guid once: the registered projects' children, the
        /// objects at the other end of their dependencies, and the parents of both.
        /// </summary>
        public ProjectElement[] Reload()
        {
            // IsReloading becomes true here and is set back to false only by OnReloadCompleted at
            // the end of this method.
            OnReloadStarted();

            // часть 1 - сначала перезагружаем все зависимости для каждого проекта
            this.DependencyService.ReloadDependencies();

            // The reference of the first registered project, the constructor's one, drives all
            // loading below. A project whose child collection is not loaded contributes no
            // children in the first step.
            ProjectManagementReference reference = (ProjectManagementReference) _projects.First().Reference;

            // 1. загружаем все чайлды каждого добавленного исходного проекта
            ReferenceObject[] children = _projects
                .OfType<ReferenceObject>()
                .FlattenManyUnique(x => x.Children.State == LoadState.Loaded 
                    ? x.Children.OfType<ReferenceObject>() 
                    : Array.Empty<ReferenceObject>(), x => x.Guid)
                .ToArray();

            // 1. дозагружаем тех, которых ещё не загрузили
            var notLoadedYet = children
                .Where(x => x.Children.State != LoadState.Loaded)
                .ToArray();

            // Only children whose own child collections are not loaded yet are loaded recursively,
            // so subtrees that are already loaded are not fetched again.
            List<ReferenceObject> recursiveChildren = reference.RecursiveLoad(
                notLoadedYet, RelationLoadSettings.RecursiveLoadDirection.Children);

            // Recursive results can repeat first-level children, so the union is deduplicated by
            // Guid: children A and B plus recursive results B and C give A, B and C. The
            // dependency query after this takes both ends of every dependency of these children
            // and removes the children themselves. Except also yields each Guid once.
            children = children
                .Concat(recursiveChildren)
                .Distinct(x => x.Guid)
                .ToArray();

            // 2. догружаем все связанные объекты, которые ещё не загружены
            Guid[] ids = children               
                    .SelectMany(x => this.DependencyService.GetDependencies(x.SystemFields.Guid))
                    .SelectMany(x => new[] { x.MasterTask, x.SlaveTask })
                    .Except(children.Select(x => x.SystemFields.Guid))
                    .ToArray();

            // грузим связанные объекты
            List<ReferenceObject> other = reference.Find(ids);

            // Objects that are not ProjectElement are dropped here. Parents are then loaded for
            // this set and placed ahead of it, and duplicates are removed by Guid, so a parent
            // that is also a child appears once.
            ProjectElement[] values = children
                .Concat(other)
                .OfType<ProjectElement>()
                .ToArray();

            // 3. рекурсивно грузим родительские объекты
            values = reference.RecursiveLoad(values, RelationLoadSettings.RecursiveLoadDirection.Parents)
                .OfType<ProjectElement>()
                .Concat(values)
                .Distinct(x => x.SystemFields.Guid)
                .ToArray();

            // 4. обновляем все загруженные проекты
            Reference.Reload(values, true);

            // The control-point cache is rebuilt from the reloaded elements rather than from the
            // project list used at construction.
            ControlPointManager.Clear();
            ControlPointManager.FillCache(values);

            // The workload and access caches are discarded so that later queries recompute from
            // the reloaded values.
            ClearResourcesSummaryWorkloadCache();
            ClearSummaryWorkloadCache();
            ClearAccessesCache();

            PredefinedResourcesService.Clear();

            OnReloadCompleted();

            return values;
        }
        #endregion

        #region Services
        public ControlPointManager ControlPointManager { get; }

        public ComplyService ComplyService { get; }

        public CollisionService CollisionService { get; }

        public DependencyService DependencyService { get; }

        public PredefinedResourcesService PredefinedResourcesService { get; }
        #endregion

        #region Projects

        /// <summary>
        /// Always the constructor's project, since owners are only ever appended.
        /// </summary>
        public Project Project => _owners.First();

        /// <summary>
        /// Returns a copy, so callers cannot change the registered list through it.
        /// </summary>
        public Project[] Projects => _projects.ToArray();

        /// <summary>
        /// Read-only wrapper over the live owners list, so later registrations show through it.
        /// </summary>
        public ReadOnlyCollection<Project> Owners => _owners.AsReadOnly();
        #endregion

        #region Styles
        public StyleSetObject Style
        {
            get => _style;
            set
            {
                // Assigning the current value again returns here and raises no event.
                if (_style == value)
                {
                    return;
                }

                _style = value;
                RaiseOnStyleSetChanged(_style);
            }
        }
        #endregion

        #region State
        /// <summary>
        /// Nothing in this class reads the flag except to save and restore it around
        /// RunOperationWithPreventingChanges.
        /// </summary>
        public bool PreventChanges { get; set; }

        /// <summary>
        /// Set only by OnReloadStarted and OnReloadCompleted.
        /// </summary>
        public bool IsReloading { get; private set; }
        #endregion

        #region Undo
        /// <summary>
        /// A null undo manager is accepted and only clears the field. A non-null one is pointed at
        /// the dependency service's dependencies reference.
        /// </summary>
        internal void SetUndoManager(UndoManager undoManager)
        {
            _undoManager = undoManager;

            if (_undoManager != null)
            {
                _undoManager.SetReference(this.DependencyService.DependenciesReference);
            }
        }
        #endregion

        #region Operation

        /// <summary>
        /// Forwards to the internal overload. The project array is reused as a ProjectElement
        /// array, not copied.
        /// </summary>
        public void RunOperationOnPlanProject(Project[] projects, Action operation)
        {
            ProjectElement[] projectValues = projects; // костыль против ковариансности
            RunOperationOnPlanProjectInternal(projectValues, operation);

        }

        internal void RunOperationOnPlanProjectInternal(ProjectElement[] projects, Action operation)
        {
            // Each project's previous flag is captured first. ToDictionary throws if the same
            // project is passed twice, and it does so before any flag is changed.
            Dictionary<ProjectElement, bool> prevChanges = projects.ToDictionary(x => x, x => x.CheckPlanStategOnEdit);

            try
            {
                // Checks are switched off for all given projects for the length of the operation.
                projects.ForEach(x => x.CheckPlanStategOnEdit = false);

                operation.Invoke(); // вариант без транзакции - мы не хотим при проверке все равно сохранять данные
            }
            finally
            {
                // Each project gets its own previous value back, even when the operation throws,
                // so a flag that was already false stays false.
                projects.ForEach(x => x.CheckPlanStategOnEdit = prevChanges[x]);
            }
        }

        /// <summary>
        /// Restores the previous value rather than false, so nested calls keep an outer true. For
        /// example, an outer call sets true, and an inner call saves true and restores true on
        /// exit.
        /// </summary>
        internal void RunOperationWithPreventingChanges(Action operation)
        {
            bool prevChanges = PreventChanges;
            
            try
            {
                this.PreventChanges = true;
                operation.Invoke();
            }
            finally
            {
                this.PreventChanges = prevChanges;
            }
        }

        /// <summary>
        /// Same pattern for operations that return a value: the result is computed inside the try,
        /// and the finally block restores the flag before the caller receives it.
        /// </summary>
        internal T RunOperationWithPreventingChanges<T>(Func<T> operation)
        {
            bool prevChanges = PreventChanges;
            try
            {
                this.PreventChanges = true;
                return operation.Invoke();
            }
            finally
            {
                this.PreventChanges = prevChanges;
            }
        }
        #endregion

        #region Init
        /// <summary>
        /// Duplicates are detected by Guid, not by reference. A second instance of an already
        /// registered project is ignored, and its dependencies are not loaded again.
        /// </summary>
        internal void RegisterProject(Project project)
        {
            if (_projects.Any(p => p.SystemFields.Guid == project.SystemFields.Guid))
            {
                return;
            }

            _projects.Add(project);
            this.DependencyService.LoadDependencies(project);
        }

        /// <summary>
        /// A project already among the owners is ignored, even if it is missing from _projects.
        /// Otherwise it is added to the owners and then registered, and registration itself skips
        /// it if it is already there.
        /// </summary>
        internal void RegisterOwnerProject(Project project)
        {
            if (_owners.Any(p => p.SystemFields.Guid == project.SystemFields.Guid))
            {
                return;
            }

            _owners.Add(project);
            RegisterProject(project);
        }
        #endregion

        #region ProjectElement 
        public ProjectElement GetProjectElement(Guid guid)
        {
            return GetProjectElementCore(guid: guid);
        }

        public ProjectElement GetProjectElement(int id)
        {
            return GetProjectElementCore(id: id);
        }

        /// <summary>
        /// A non-zero id wins, and guid is used only when id is 0; both at their defaults throw.
        /// The found object is resolved through GetActual. The result is null when nothing is found
        /// or when the actual object is not a ProjectElement.
        /// </summary>
        public ProjectElement GetProjectElementCore(int id = 0, Guid guid = default(Guid))
        {
            if(id == 0)
            {
                if(guid == default(Guid))
                {
                    throw new ArgumentException("One of arguments (id, guid) must be defined");
                }
            }

            var reference = GetProjectReference();
            
            ProjectManagementReferenceObject element = id != 0 ? reference.Find(id) : reference.Find(guid);
            return element?.GetActual() as ProjectElement;
        }

        private ProjectManagementReference GetProjectReference()
        {
            // делаем так (вот эта мутотень) от того, что если PDM отключен из-за лицензоного лимита,
            // то в объекте Reference в _references нет ссылки на объект "ProjectManagementReference"
            // а есть просто "MappingReference" - почему это происходит - фиг его знает, 
            // может, в целях совместимости, ну да ладно

            var reference = this.Project.Reference;

            // For a slave reference, the manager reference is fetched by ReferenceId from the
            // storage found in it. Without a storage, a new ProjectManagementReference on the same
            // connection is created on each call. The as cast gives null if the storage returns
            // another type.
            if (reference.IsSlave)
            {
                var storage = reference.FindStorageInReference();
                reference = storage != null
                    ? storage.Get(ProjectManagementReference.ReferenceId, true) as ProjectManagementReference
                    : new ProjectManagementReference(reference.Connection);
            }

            return reference;
        }
        #endregion

        /// <summary>
        /// Find runs immediately, but the GetActual projection and the Project filter run only when
        /// the result is enumerated. Objects that resolve to other types are dropped.
        /// </summary>
        internal IEnumerable<Project> GetProjects(Guid[] ids)
        {
            List<ReferenceObject> referenceObjects = this.GetProjectReference().Find(ids);
            IEnumerable<ReferenceObject> actualValues = referenceObjects.Select(x => x.GetActual());
            IEnumerable<Project> projects = actualValues.OfType<Project>();           
            return projects;
        }

        #region Relations
        /// <summary>
        /// Loads children for the projects in _projects at call time, which in the constructor is
        /// only the single initial project.
        /// </summary>
        private void LoadProjectsRelationTree(ProjectManagementReference reference)
        {
            // загружаем объекты с детьми - для дальнейшего поиска объектов для пересчета
            new RelationTree(_projects).Load(reference.LoadSettings, RelationLoadSettings.RecursiveLoadDirection.Children);
        }

        internal bool ContainsProject(Project project)
        {
            // Matched by Guid, the same way RegisterProject checks for duplicates.
            return _projects.Any(p => p.SystemFields.Guid == project.SystemFields.Guid);
        }
        #endregion

        internal void RaiseOnResourcesChanged()
        {
            // Does nothing when there are no subscribers.
            OnResourcesChanged?.Invoke();
        }

        internal void RaiseOnStyleSetChanged(StyleSetObject styleSet)
        {
            OnStyleSetChanged?.Invoke(styleSet);
        }

        #region Simulation
        private void OnReloadStarted()
        {
            IsReloading = true;

            ReloadStarted?.Invoke(this, EventArgs.Empty);
        }

        private void OnReloadCompleted()
        {
            IsReloading = false;

            ReloadCompleted?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region Comply
        /// <summary>
        /// Возвращает список задач для подключения к процессам просчета зависимостей
        /// </summary>
        /// <returns></returns>
        public ICollection<ProjectElement> GetElementsToCheck()
        {
            // The project itself comes first, followed by all of its recursively loaded
            // descendants.
            List<ProjectElement> result = new List<ProjectElement> { this.Project };

            var children = this.Project.Children.RecursiveLoad(false);
            result.AddRange(children.OfType<ProjectElement>()); // без Distinct - такого не допускаем в проекте

            // Guids of objects synchronized with any collected element, each taken once.
            Guid[] guids = result
                .SelectMany(x => x.GetSynchronizedObjectsGuids())
                .Distinct()
                .ToArray();

            // The list returned by Find is discarded; only the call's effect on the reference is
            // wanted.
            this.Project.Reference.Find(guids);

            // Only the project and its descendants are returned; the synchronized objects are not
            // part of the result.
            return result;
        }
        #endregion

        #region API

        #region CollisionService

        /// <summary>
        /// Выполняет проверку на сквозные коллизии элемента
        /// </summary>
        /// <param name="element">Проверяемый объект</param>
        [Obsolete]
        public IEnumerable<Collision> CheckElementAndDependents(ProjectElement element)
        {
            // Like every Obsolete member below, this forwards unchanged to CollisionService,
            // ComplyService or DependencyService and keeps no state of its own.
            return this.CollisionService.CheckElementAndDependents(element);
        }

        /// <summary>
        /// Категории коллизий, которые не нужно обрабатывать
        /// </summary>
        [Obsolete]
        public IEnumerable<CollisionCategories> ExcludeCategories
        {
            // Reads and writes the collision service's setting directly, so a value set here also
            // applies to calls made on CollisionService itself.
            get => this.CollisionService.ExcludeCategories;
            set => this.CollisionService.ExcludeCategories = value;
        }

        /// <summary>
        /// Возвращает список коллизий выбранного элемента
        /// </summary>
        /// <param name="element">Входной элемент</param>
        /// <returns></returns>
        [Obsolete]
        public IEnumerable<Collision> CheckElementCategories(ProjectElement element)
        {
            return this.CollisionService.CheckElementCategories(element);
        }
        #endregion

        #region ComplyService

        [Obsolete]
        public void ComplyDependencies(ProjectElement element)
        {
            this.ComplyService.ComplyDependencies(element);
        }

        [Obsolete]
        public event EventHandler<ProcessEventArgs> OnProcess
        {
            // Handlers are attached to the comply service's event, so a handler added here can
            // also be removed through ComplyService, and the reverse.
            add => this.ComplyService.OnProcess += value;
            remove => this.ComplyService.OnProcess -= value;
        }

        [Obsolete]
        public event ComplyDependencyEventHandler OnComplyDependency
        {
            add => this.ComplyService.OnComplyDependency += value;
            remove => this.ComplyService.OnComplyDependency -= value;
        }
        #endregion

        #region DependencyService
        [Obsolete]
        public Func<ProjectManager, ProjectElement, ProjectElement, IDependency> OnCreateDependencyAction
        {
            // The callback is stored only on DependencyService; this property holds no copy.
            get => this.DependencyService.OnCreateDependencyAction;
            set => this.DependencyService.OnCreateDependencyAction = value;
        }

        [Obsolete]
        public DependenciesReference DependenciesReference => this.DependencyService.DependenciesReference;


        /// <summary>
        /// Возвращает существующую зависимость между двумя указанными хранимыми объектами.
        /// </summary>
        /// <param name="master">Ведущий объект (Идентификатор).</param>
        /// <param name="slave">Ведомый объект (Идентификатор).</param>
        [Obsolete]
        public IDependency FindDependency(Guid master, Guid slave)
        {
            return this.DependencyService.FindDependency(master, slave);
        }

        /// <summary>
        /// Возвращает зависимость между указанными хранимыми объектами указанного типа.
        /// </summary>
        /// <param name="master">Ведущий объект (Идентификатор).</param>
        /// <param name="slave">Ведомый объект (Идентификатор).</param>
        /// <param name="type">Тип зависимости.</param>
        [Obsolete]
        public IDependency FindDependency(Guid master, Guid slave, DependencyType type)
        {
            return this.DependencyService.FindDependency(master, slave, type);
        }

        [Obsolete]
        public IEnumerable<IDependency> GetDependencies(Guid projectElement)
        {
            return this.DependencyService.GetDependencies(projectElement);
        }

        [Obsolete]
        public IDependency CreateDependency(Guid master, Guid slave)
        {
            return this.DependencyService.CreateDependency(master, slave);
        }


        /// <summary>
        /// Удалить зависимость (связь FS) между указанными задачами
        /// </summary>
        /// <param name="masterElement">Предшествующий объект.</param>
        /// <param name="slaveElement">Основной объект.</param>
        [Obsolete]
        public void DeleteDependency(Guid masterElement, Guid slaveElement)
        {
            this.DependencyService.DeleteDependency(masterElement, slaveElement);
        }

        /// <summary>
        /// Удалить зависимость (связь FS) между указанными объектами
        /// </summary>
        /// <param name="masterElement">Предшествующий объект.</param>
        /// <param name="slaveElement">Основной объект.</param>
        [Obsolete]
        public void DeleteDependency(ProjectElement masterElement, ProjectElement slaveElement)
        {
            this.DependencyService.DeleteDependency(masterElement, slaveElement);
        }

        /// <summary>
        /// Удалить зависимость между указанными объектами
        /// </summary>
        /// <param name="masterElement">Предшествующий объект.</param>
        /// <param name="slaveElement">Основной объект.</param>
        [Obsolete]
        public void DeleteDependency(ProjectElement masterElement, ProjectElement slaveElement, DependencyType dependencyType)
        {
            this.DependencyService.DeleteDependency(masterElement, slaveElement, dependencyType);
        }


        /// <summary>
        /// Удалить все зависимости объекта
        /// </summary>
        /// <param name="projectElement">Объект.</param>
        [Obsolete]
        public void DeleteDependencies(ProjectElement projectElement)
        {
            this.DependencyService.DeleteDependencies(projectElement);
        }

        /// <summary>
        /// Удаляет указанные зависимости
        /// </summary>
        /// <param name="projectElements"></param>
        [Obsolete]
        public void DeleteDependencies(IEnumerable<ProjectElement> projectElements)
        {
            this.DependencyService.DeleteDependencies(projectElements);
        }

        /// <summary>
        /// Создание зависимости между новым объектом и его родителем.
        /// </summary>
        /// <param name="newObject">Создаваемый объект.</param>
        /// <param name="save">Необходимо ли сохранить зависимость в базу данных.</param>
        [Obsolete]
        public DependencyObject CreateHierarchyDependencyForNewObject(ProjectElement newObject, bool save)
        {
            return this.DependencyService.CreateHierarchyDependencyForNewObject(newObject, save);
        }

        /// <summary>
        /// Создает зависимость между указанными объектами.
        /// </summary>
        /// <param name="masterElement">Предшествующий объект.</param>
        /// <param name="slaveElement">Основной объект.</param>
        /// <param name="save">Записать созданную зависимость в базу (вызвать IReferenceObject.Save).</param>
        /// <param name="dependencyType">Тип зависимости.</param>
        [Obsolete]
        public IDependency CreateDependency(ProjectElement masterElement, ProjectElement slaveElement, DependencyType? dependencyType, bool silent, bool save = true)
        {
            // The nullable dependency type and the silent and save flags are passed through
            // unchanged.
            return this.DependencyService.CreateDependency(masterElement, slaveElement, dependencyType, silent, save);
        }


        /// <summary>
        /// Метод для создания всех необходимых зависимостей между объектами.
        /// Восстанавливает удаленные по какой-либо причине зависимости.
        /// </summary>
        /// <param name="items"></param>
        /// <param name="runComply"></param>
        [Obsolete]
        public void RepairDependencies(ICollection<ProjectElement> items, bool runComply)
        {
            this.DependencyService.RepairDependencies(items, runComply);
        }

        [Obsolete]
        public void ReloadDependencies()
        {
            // Reload already calls the dependency service's reload as its first step.
            this.DependencyService.ReloadDependencies();
        }


        /// <summary>
        /// Возвращает существует ли путь от одного проектного объекта к другому
        /// </summary>
        [Obsolete]
        internal bool HasPath(ProjectElement masterElement, ProjectElement slaveElement)
        {
            return this.DependencyService.HasPath(masterElement, slaveElement);
        }
        #endregion

        #region API
        /// <summary>
        /// Access checks apply only when a project exists, its IsAccessesUsed value is true and no
        /// access-free action is running.
        /// </summary>
        private bool IsAccessEnabled => Project != null && Project.IsAccessesUsed.Value && !_disableAccess;

        public ProjectAccesses GetAccess(ProjectElement element)
        {
            if (!IsAccessEnabled)
            {
                return ProjectAccesses.Unlimited;
            }

            // An element flagged IsAdded is put into the access collection before the lookup by
            // its Guid.
            if (element.IsAdded)
            {
                _accesses.Add(element);
            }

            return _accesses.GetAccess(this, element.SystemFields.Guid);
        }

        /// <summary>
        /// This Guid overload skips that step, so it never adds new elements to the access
        /// collection.
        /// </summary>
        internal ProjectAccesses GetAccess(Guid elementGuid)
        {
            if (!IsAccessEnabled)
            {
                return ProjectAccesses.Unlimited;
            }

            return _accesses.GetAccess(this, elementGuid);
        }

        internal void SetAccessModified(ProjectElement element)
        {
            // Has no IsAccessEnabled shortcut, so the element is marked modified even while access
            // checks are off.
            _accesses.SetModified(element.SystemFields.Guid);
        }

        internal void ExecuteAccessFreeAction(Action action)
        {
            // A nested call runs the action directly while access checks are already off.
            if (_disableAccess)
            {
                action();
                return;
            }

            // The flag is reset in finally, so an exception in the action still turns access
            // checks back on.
            _disableAccess = true;

            try
            {
                action();
            }
            finally
            {
                _disableAccess = false;
            }
        }

        /// <summary>
        /// Also called at the end of Reload.
        /// </summary>
        internal void ClearAccessesCache() => _accesses.Clear();
        #endregion

        #region Workload
        /// <summary>
        /// The collection is created on first request and reused until a clear sets it back to
        /// null. Passing true selects the resource workload fields.
        /// </summary>
        internal double GetResourcesSummaryWorkload(ProjectElement projectElement, WorkloadType type)
        {
            if (_resourcesSummaryWorkloadCollection == null)
            {
                _resourcesSummaryWorkloadCollection = new ProjectsWorkloadsCollection(Project, true); 
            }

            return _resourcesSummaryWorkloadCollection.GetWorkload(projectElement, type);
        }
        /// <summary>
        /// Called by Reload, ChangeElementParent and DeleteElements, since each can change the
        /// sums.
        /// </summary>
        internal void ClearResourcesSummaryWorkloadCache()
        {
            _resourcesSummaryWorkloadCollection = null;        
        }


        /// <summary>
        /// Passing false selects the elements' own Workload and ActualWorkLoad values.
        /// </summary>
        internal double GetSummaryWorkload(ProjectElement projectElement, WorkloadType type)
        {
            if (_summaryWorkloadCollection == null)
            {
                _summaryWorkloadCollection = new ProjectsWorkloadsCollection(Project, false);
            }

            return _summaryWorkloadCollection.GetWorkload(projectElement, type);
        }
        internal void ClearSummaryWorkloadCache()
        {
            _summaryWorkloadCollection = null;
        }
        #endregion

        #region Hierarchy
        /// <summary>
        /// A null parent is passed to the access collection as Guid.Empty. Both workload caches are
        /// dropped because the summed values depend on the hierarchy.
        /// </summary>
        internal void ChangeElementParent(ProjectElement element, ProjectElement parent)
        {
            _accesses.ChangeParent(element.SystemFields.Guid, parent != null ? parent.SystemFields.Guid : Guid.Empty);
            ClearResourcesSummaryWorkloadCache();
            ClearSummaryWorkloadCache();
        }
        #endregion

        #region Delete

        /// <summary>
        /// Removes the dependencies of the deleted elements and drops both workload caches. The
        /// access cache is left as it is.
        /// </summary>
        internal void DeleteElements(List<ProjectElement> elements)
        {
            this.DependencyService.DeleteDependencies(elements);
            ClearResourcesSummaryWorkloadCache();
            ClearSummaryWorkloadCache();
        }
        #endregion

        #endregion
    }

    #region ProjectWorkload
    /// <summary>
    /// Each instance reads one project's WorkloadSetMethod, which decides whether an element's own
    /// values are added to its children's sums.
    /// </summary>
    internal class ProjectsWorkloadsCollection
    {
        /// <summary>
        /// Plan and actual sums keyed by element Id. CalculateWorkload writes both at once, so a
        /// later request for the other type is answered from the cache.
        /// </summary>
        private readonly ConcurrentDictionary<int, double> _summaryPlanWorkload = new ConcurrentDictionary<int, double>();
        private readonly ConcurrentDictionary<int, double> _summaryActualWorkload = new ConcurrentDictionary<int, double>();

        public ProjectsWorkloadsCollection(Project project, bool resourcesWorkload)
        {
            _project = project;
            _resourcesWorkload = resourcesWorkload;
        }

        private readonly Project _project;
        /// <summary>
        /// True reads SummaryPlannedResourcesWorkLoad and SummaryActualResourcesWorkLoad local
        /// values; false reads Workload and ActualWorkLoad.
        /// </summary>
        private readonly bool _resourcesWorkload;

        public double GetWorkload(ProjectElement projectElement, WorkloadType type)
        {
            // Два ConcurrentDictionary - возможно, неправильно, можно сделать один SummaryWorkload, как-то еще перегруппировать

            double value;
            // Any type other than SummaryPlannedResources reads the actual-workload dictionary.
            ConcurrentDictionary<int, double> sourceWorkload = type == WorkloadType.SummaryPlannedResources ? _summaryPlanWorkload : _summaryActualWorkload;

            if (sourceWorkload.TryGetValue(projectElement.SystemFields.Id, out value))
            {
                return value;
            }

            // A leaf needs no tree, so CalculateWorkload gets null; it never touches the tree when
            // HasChildren is false.
            if (!projectElement.HasChildren)
            {
                return CalculateWorkload(null, projectElement, type);
            }

            Tree<ProjectElement> tree = Tree<ProjectElement>.CreateTreeByRoot(projectElement);

            // Depths run from the deepest level up to the root at depth 0, so every child's sum is
            // stored before its parent reads it. For a root, child and grandchild, the order is
            // depth 2, then 1, then 0. Nodes on one depth run in parallel because each reads only
            // the level below.
            for (int i = tree.MaxDepth; i >= 0; i--)
            {
                Parallel.ForEach(tree.GetObjectsByDepth(i), node =>
                {
                    // Nodes already cached, such as a subtree summed by an earlier request, are
                    // skipped.
                    if (sourceWorkload.TryGetValue(node.SystemFields.Id, out value))
                    {
                        return;
                    }

                    CalculateWorkload(tree, node, type);
                });
            }

            // The root is written at depth 0, so the fallback of 0 applies only if it was not
            // stored.
            return sourceWorkload.TryGetValue(projectElement.SystemFields.Id, out value) ? value : 0;
        }

        private double CalculateWorkload(Tree<ProjectElement> tree, ProjectElement projectElement, WorkloadType type)
        {
            double planWorkload = 0;
            double actualWorkload = 0;

            // Children come from the tree, and only stored child values are added; a child with no
            // entry adds nothing.
            if (projectElement.HasChildren)
            {
                foreach (ProjectElement childElement in tree.GetChildren(projectElement))
                {
                    if (_summaryPlanWorkload.TryGetValue(childElement.SystemFields.Id, out double value))
                    {
                        planWorkload += value;
                    }

                    if (_summaryActualWorkload.TryGetValue(childElement.SystemFields.Id, out value))
                    {
                        actualWorkload += value;
                    }
                }
            }

            // Own values are added when the project's workload method counts all elements, or as a fallback when
            // all children sum to zero. For example, children of 3 and 5 give 8 when the method is
            // Leaves, and 8 plus the element's own value when it is All.
            if ((SummaryWorkloadSetMethods)_project.WorkloadSetMethod.Value == SummaryWorkloadSetMethods.All || (planWorkload == 0 && actualWorkload == 0))
            {
                // A leaf always reaches this branch because its sums start at 0, so its own values
                // become its totals under either method.
                planWorkload += _resourcesWorkload ? projectElement.SummaryPlannedResourcesWorkLoad.LocalValue : projectElement.Workload;
                actualWorkload += _resourcesWorkload ? projectElement.SummaryActualResourcesWorkLoad.LocalValue : projectElement.ActualWorkLoad;
            }

            // Both totals are stored even when only one type was requested, and they overwrite any
            // earlier entry for the same Id.
            _summaryPlanWorkload[projectElement.SystemFields.Id] = planWorkload;
            _summaryActualWorkload[projectElement.SystemFields.Id] = actualWorkload;

            return type == WorkloadType.SummaryPlannedResources ? planWorkload : actualWorkload;
        }
    }
    #endregion
}
