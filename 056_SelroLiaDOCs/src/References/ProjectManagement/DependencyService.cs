/*
 * Keeps an in-memory cache of task dependencies for a project manager in step with the
 * dependencies reference, and creates, deletes, validates and repairs those dependencies. The
 * constructor fills the cache and subscribes to DependenciesReference.DependencyChanged, whose
 * handler copies reported additions and deletions into the cache and asks ComplyService to
 * recomply the affected elements. Before creation, access rights are checked and
 * ValidateDependency runs; its cycle check searches a graph built from link and parent-to-child
 * edges. Only after that does the dependency get saved or handed to OnCreateDependencyAction. Bulk
 * edits run inside the owner's RunOperationWithPreventingChanges and then raise one comply call
 * for all the elements they touched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Access;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.ProjectManagement;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.Model.ProjectManagementAccess;
using SelroLia.DOCs.References.Dependencies;
using SelroLia.DOCs.Utils;
using SelroLia.DOCs.References.WorkTime;
using System.Threading.Tasks;
using AccessRights = SelroLia.DOCs.Model.AccessRights;
using ReferenceCache = SelroLia.DOCs.Utils.ReferenceCache;

namespace SelroLia.DOCs.References.ProjectManagement
{
	public class DependencyService
	{
		/// <summary>
		/// Id of the unit that RecalcDependenciesDelaysImpl looks up first; recalculation stops if
		/// that unit is missing or has no Coefficient.
		/// </summary>
		private static readonly Guid _dayUnitId = new Guid("e22cdf3a-1d6e-4974-9279-25f5e9789e2d");

		private readonly ProjectManager _owner;
		/// <summary>
		/// Shared cache of dependencies, filled by LoadDependencies and kept current by the
		/// DependencyChanged handler, RepairDependencies, RemoveIncorrectDependency and
		/// VerifyLinkDependencies; every query and validation here reads it rather than the
		/// database.
		/// </summary>
		private readonly DependenciesCollection _dependencies;
        /// <summary>
        /// Projects whose dependencies the DependencyChanged handler accepts; LoadDependencies
        /// appends the projects reached by the loaded dependencies.
        /// </summary>
        private readonly List<Project> _projects;

		/// <summary>
		/// Called by CreateDependency when it is not silent or has no type; if no delegate is set,
		/// CreateDependency returns null for those calls.
		/// </summary>
		public Func<ProjectManager, ProjectElement, ProjectElement, IDependency> OnCreateDependencyAction { get; set; }

        public DependenciesReference DependenciesReference { get; }

        public DependencyService(ProjectManager owner, DependenciesCollection dependencies, Project project, List<Project> projects)
        {
            _owner = owner;
            _dependencies = dependencies;
            _projects = projects;

			// Uses the storage the project reference already belongs to, and only creates a new
			// cache on the connection when none is found.
			ReferencesStorage storage = project.Reference.FindStorageInReference() ?? ReferenceCache.Create(project.Reference.Connection);
			DependenciesReference = storage.Get(DependenciesReference.ReferenceId, true) as DependenciesReference;
			
			LoadDependencies(project);

			// From here on, dependency changes reported by the reference are mirrored into
			// _dependencies by the handler.
			DependenciesReference.DependencyChanged += _dependenciesReference_DependencyChanged;
			DependenciesReference.ProjectManager = owner;
        }

        public IDependency FindDependency(Guid master, Guid slave)
		{
			return _dependencies.FirstOrDefault(master, slave);
		}

		public IDependency FindDependency(Guid master, Guid slave, DependencyType type)
		{
			return _dependencies.FirstOrDefault(master, slave, d => d.Type == type);
		}

		public IEnumerable<IDependency> GetDependencies(Guid projectElement)
		{
			// The element's guid is passed as both master and slave filter; callers such as
			// GetOutLinks, GetDescendants and ValidateDependency then pick out which end matches.
			return _dependencies.Where(projectElement, projectElement);
		}

		public IDependency CreateDependency(Guid master, Guid slave)
		{
			ProjectElement masterElement = _owner.GetProjectElement(master);
            ProjectElement slaveElement = _owner.GetProjectElement(slave);

            // Passes no type and silent false, so the private checks run and the object itself
            // comes from OnCreateDependencyAction.
            return CreateDependency(masterElement, slaveElement, null, false);
		}

		public void DeleteDependency(Guid masterElement, Guid slaveElement)
		{
			DependenciesReference.DeleteDependency(masterElement, slaveElement);
		}

		public void DeleteDependency(ProjectElement masterElement, ProjectElement slaveElement)
		{
			DeleteDependency(masterElement.SystemFields.Guid, slaveElement.SystemFields.Guid);
		}

		public void DeleteDependency(ProjectElement masterElement, ProjectElement slaveElement, DependencyType dependencyType)
		{
			DependenciesReference.DeleteDependency(
				masterElement.SystemFields.Guid, 
				slaveElement.SystemFields.Guid, 
				dependencyType);
		}

		public void DeleteDependencies(ProjectElement projectElement)
		{
			DependenciesReference.DeleteDependencies(projectElement.SystemFields.Guid);
		}

		public void DeleteDependencies(IEnumerable<ProjectElement> projectElements)
		{
			_owner.RunOperationWithPreventingChanges(() =>
			{
				// A hash set removes duplicate elements and makes the Contains checks in
				// GetOutLinkElements cheap.
				var projectElementGuids = projectElements.Select(p => p.SystemFields.Guid).ToHashSet();
				// The opposite ends are read from the cache before the delete, while the links
				// still connect the deleted elements to their neighbours.
				var outLinks = GetOutLinkElements(projectElementGuids);

				DependenciesReference.DeleteDependencies(projectElementGuids.ToArray());

				// Only neighbours that still resolve to loaded elements are recomplied; the
				// deleted elements themselves are not included.
				if (outLinks.Count > 0)
				{
					_owner.ComplyService.RaiseOnComplyDependency(
						outLinks
						.Select(_owner.GetProjectElement)
						.SkipNulls()
						.ToArray());
				}
			});
		}

		public void DeleteLinks(IEnumerable<ProjectElement> projectElements, DeleteDependenciesMode mode)
        {
			_owner.RunOperationWithPreventingChanges(() =>
			{
				var projectElementGuids = projectElements.Select(p => p.SystemFields.Guid).ToHashSet();

                // Nothing to delete or comply for an empty input.
                if (projectElementGuids.Count == 0)
                    return;

                // The elements themselves are always recomplied; with mode All, the neighbours on
                // the far side of their outgoing links are added as well.
                var itemsForComply = projectElementGuids
                    .Select(_owner.GetProjectElement)
                    .SkipNulls()
                    .ToList();

                if (mode == DeleteDependenciesMode.All)
                {
                    var outLinks = GetOutLinkElements(projectElementGuids)
                        .Select(_owner.GetProjectElement)
                        .SkipNulls();

                    itemsForComply.AddRange(outLinks);
                }

				// Deletion happens after the neighbour list is built, since that list is read from
				// links that this call removes.
				DependenciesReference.DeleteLinks(projectElementGuids, mode);

                _owner.ComplyService.RaiseOnComplyDependency(itemsForComply.ToArray());
            });
		}
        
		/// <summary>
        /// Get the opposite elements from the dependencies of the elements that passed through the parameter, in a double way
        /// </summary>
        /// <param name="linkElements"> Elements of the project for which you need to get opposite elements </param>
        /// <returns> Collection of opposite elements in dependencies </returns>
        private HashSet<Guid> GetOutLinkElements(ICollection<Guid> linkElements)
        {
            // For a link A->B with only A in linkElements, B is added; for C->A, C is added.
            var itemsForComply = new HashSet<Guid>();
            foreach (var dependency in GetOutLinks(linkElements))
            {
                // A link whose master is in the set contributes its slave; otherwise its master is
                // the outside end.
                if (linkElements.Contains(dependency.MasterTask))
                    itemsForComply.Add(dependency.SlaveTask);
                else
                    itemsForComply.Add(dependency.MasterTask);
            }

            return itemsForComply;
        }

		public DependencyObject CreateHierarchyDependencyForNewObject(ProjectElement newObject, bool save)
		{
            // exclude if new object in root or if adding to top hierarchy dependency
			if (newObject?.Parent == null || GetDependencies(newObject.Parent.SystemFields.Guid, newObject.SystemFields.Guid, DependencyType.ParentToChild, DependenciesCollection.MasterAndSlaveTaskOperator.And).FirstOrDefault() != null)
				return null;

            // Silent with ParentToChild, so the object is built directly and, when save is true,
            // saved; the cast yields null if the result is not a DependencyObject.
            return CreateDependency(
                newObject.Parent,
                newObject,
                DependencyType.ParentToChild,
                true,
                save) as DependencyObject;
		}
        /// <summary>
        /// Checks access, validates, then either builds and optionally saves a DependencyObject
        /// itself (silent with a type) or delegates to OnCreateDependencyAction. Any failed check
        /// throws InvalidOperationException before anything is created.
        /// </summary>
        public IDependency CreateDependency(ProjectElement masterElement, ProjectElement slaveElement, DependencyType? dependencyType,
            bool silent, bool save = true)
        {
            if (masterElement == null)
                throw new ArgumentNullException(nameof(masterElement));

            if (slaveElement == null)
                throw new ArgumentNullException(nameof(slaveElement));

            // Change rights on both ends are required only for link types (or no type) and
            // Synchronization; ParentToChild skips this check.
            if ((dependencyType.IsNullOrLink() || dependencyType == DependencyType.Synchronization))
            {
                if (!AccessRights.IsCommandAllowed(AccessType.Object.Change, masterElement))
                    throw new InvalidOperationException(
                        Resources.ProjectManagement.Messages.CannotCreateDependency + Environment.NewLine +
                        string.Format(Resources.ProjectManagement.Messages.NoAccessToChangeProjectElement, masterElement));

                if (!AccessRights.IsCommandAllowed(AccessType.Object.Change, slaveElement))
                    throw new InvalidOperationException(
                        Resources.ProjectManagement.Messages.CannotCreateDependency + Environment.NewLine +
                        string.Format(Resources.ProjectManagement.Messages.NoAccessToChangeProjectElement, slaveElement));
            }

            // Synchronization needs the Synchronization access on both ends, whereas links need
            // only Parameters access on the slave.
            if (dependencyType == DependencyType.Synchronization)
            {
                if (!masterElement.HasAccess(ProjectAccesses.Synchronization))
                    throw new InvalidOperationException(
                        ProjectManagementAccessTexts.Instance.FormatText(masterElement, ProjectAccesses.Synchronization));

                if (!slaveElement.HasAccess(ProjectAccesses.Synchronization))
                    throw new InvalidOperationException(
                        ProjectManagementAccessTexts.Instance.FormatText(slaveElement, ProjectAccesses.Synchronization));
            }
            else if (dependencyType.IsNullOrLink() && !slaveElement.HasAccess(ProjectAccesses.Parameters))
            {
                throw new InvalidOperationException(
                    ProjectManagementAccessTexts.Instance.FormatText(
                        slaveElement, ProjectAccesses.Parameters, Resources.ProjectManagement.Messages.CannotCreateDependency));
            }

            // Validation runs for every link, but for other types only when the slave is not newly
            // added, so a new child can get its parent link without the cycle search.
            if (!slaveElement.IsAdded || dependencyType.IsNullOrLink())
                ValidateDependency(masterElement, slaveElement, dependencyType, true);

            // Only a silent call with an explicit type builds the object here; the rest go to
            // OnCreateDependencyAction.
            if (silent && dependencyType != null)
            {
                DependenciesType dependencyClass = DependenciesReference.Classes.Find(DependenciesTypes.Keys.DependencyObject);

                DependencyObject dependency = (DependencyObject)DependenciesReference.CreateReferenceObject(dependencyClass);

                dependency.MasterTask.Value = masterElement.SystemFields.Guid;
                dependency.SlaveTask.Value = slaveElement.SystemFields.Guid;
                dependency.MasterProject.Value = masterElement.Project.SystemFields.Guid;
                // A parent-to-child link to a non-project element is stored under the parent's
                // project; a nested project keeps its own project as SlaveProject.
                dependency.SlaveProject.Value = dependencyType == DependencyType.ParentToChild && !slaveElement.Class.IsProject
                    ? masterElement.Project.SystemFields.Guid
                    : slaveElement.Project.SystemFields.Guid;
                dependency.DependencyType.Value = (int)dependencyType;

                // With save false, EndChanges is not called here, so the returned object is left
                // for the caller to save.
                if (save)
                {
                    _owner.RunOperationWithPreventingChanges(() => dependency.EndChanges());
                }

                return dependency;
            }

            // Returns null when no delegate is set.
            return OnCreateDependencyAction?.Invoke(_owner, masterElement, slaveElement);
        }

        /// <summary>
        /// Makes each item's parent-to-child dependency match its current Parent: deletes cached
        /// dependencies whose ends no longer exist, deletes hierarchy links of root items, and
        /// repoints or creates a link where needed. It then drops extra links and refreshes the
        /// cache for the repaired children. Recomply runs only if runComply is set and something
        /// changed.
        /// </summary>
        public void RepairDependencies(ICollection<ProjectElement> items, bool runComply)
        {
            if (items == null || !items.Any())
                return;

            bool changed = false;
            _owner.RunOperationWithPreventingChanges(() =>
            {
                // Broken links are removed first so they are not picked up by the hierarchy
                // queries below.
                RemoveIncorrectDependency(items);

                List<Guid> repairDependencies = new List<Guid>();
				// Hierarchy links are read from the reference, not from the cache, so changes made
				// in this loop act on stored objects.
				var parentDependencies = DependenciesReference
					.FindParentToChildDependencies(items.Select(ch => ch.SystemFields.Guid).ToArray());

				foreach (var child in items)
                {
                    var parent = child.Parent;
					// Lazy query over parentDependencies; each later use re-enumerates it.
					var dependencies = parentDependencies.Where(d => d.SlaveTask.Value == child.SystemFields.Guid);

					// An item with no parent should have no hierarchy link, so all of its links
					// are deleted.
					if (parent == null)
                    {
						foreach (var dependency in dependencies)
						{
							changed = true;
							dependency.Delete();
						}

                        continue;
                    }

					var dependency2 = dependencies.FirstOrDefault(d => d.MasterTask.Value == parent.SystemFields.Guid);

					// No link from the current parent exists, so an existing link is repointed if
					// there is one; otherwise a new one is created.
					if (dependency2 == null)
                    {
                        changed = true;
						dependency2 = dependencies.FirstOrDefault();

                        if (dependency2 == null)
                        {
                            DependenciesType dependencyClass =
                                DependenciesReference.Classes.Find(DependenciesTypes.Keys.DependencyObject);

                            dependency2 = (DependencyObject)DependenciesReference.CreateReferenceObject(dependencyClass);

                            dependency2.MasterTask.Value = parent.SystemFields.Guid;
                            dependency2.SlaveTask.Value = child.SystemFields.Guid;
                            dependency2.MasterProject.Value = parent.Project.SystemFields.Guid;
                            dependency2.SlaveProject.Value = child.Project.SystemFields.Guid;
                            dependency2.DependencyType.Value = (int)DependencyType.ParentToChild;
                            dependency2.EndChanges();
                        }
                        else
                        {
                            // Repoints the existing link in place instead of deleting it and
                            // creating another.
                            dependency2.BeginChanges(true);
                            dependency2.MasterTask.Value = parent.SystemFields.Guid;
                            dependency2.MasterProject.Value = parent.Project.SystemFields.Guid;
                            dependency2.EndChanges();
                        }
                    }

					// Keeps dependency2 and deletes every other hierarchy link on this child.
					if (dependencies.Count() > 1)
					{
                        changed = true;
                        foreach (var dependency in dependencies)
                        {
                            if (dependency.SystemFields.Id != dependency2.SystemFields.Id)
                                dependency.Delete();
                        }
                    }

                    if (changed)
                    {
                        repairDependencies.Add(child.SystemFields.Guid);
                    }
                }
                // Replaces the cached hierarchy links of the repaired children with freshly
                // queried ones, because the cache may still hold old or deleted entries.
                if (repairDependencies.Count > 0)
                {
                    _dependencies.RemoveWhere(d => d.Type == DependencyType.ParentToChild && repairDependencies.Contains(d.SlaveTask));
                    parentDependencies = DependenciesReference.FindParentToChildDependencies(repairDependencies.ToArray());
                    _dependencies.AddRange(parentDependencies);
                }
            });
            // Comply runs after the preventing-changes operation has finished, once per item.
            if (runComply & changed)
            {
                items.ForEach(_owner.ComplyService.ComplyDependencies);
            }
        }

		public void ReloadDependencies()
		{
			// Clears before loading, because LoadDependencies skips entries already in the cache.
			_dependencies.Clear();
			LoadDependencies(_owner.Project);
		}

        internal bool HasPath(ProjectElement masterElement, ProjectElement slaveElement)
        {
            // Returns ValidateLoopAbsence's result over all cached dependencies, which is true
            // when no path leads from slave back to master.
            return ValidateLoopAbsence(masterElement.SystemFields.Guid, slaveElement.SystemFields.Guid, _dependencies.ToList());
        }

        internal bool ValidateDependency(Guid master, Guid slave, DependencyType? dependencyType, bool throwOnError)
		{
			// Same-guid check runs before lookup; null elements are rejected by the overload
			// below.
			if (slave == master)
			{
                if (throwOnError)
                    throw new InvalidOperationException(Resources.ProjectManagement.Messages.CannotCreateDependency);

                return false;
			}

			ProjectElement masterElement = _owner.GetProjectElement(master);
			ProjectElement slaveElement = _owner.GetProjectElement(slave);

			return ValidateDependency(masterElement, slaveElement, dependencyType, throwOnError);
		}

		private void _dependenciesReference_DependencyChanged(object sender, DependencyChangedArgs args)
		{
            // Ignores dependencies whose master and slave projects are both outside _projects.
            if (!_projects.Select(p => p.SystemFields.Guid).Any(p =>
                (Guid)((DependencyObject)args.Dependency).MasterProject == p ||
                (Guid)((DependencyObject)args.Dependency).SlaveProject == p))
                    return;
            
            // A deletion leaves the cache and, unless it is Synchronization or changes are being
            // prevented, both ends are recomplied.
            if (args.IsDeleted)
                {
                    _dependencies.Remove(args.Dependency);

                    if (args.Dependency.Type == DependencyType.Synchronization || _owner.PreventChanges)
                        return;
                    _owner.ComplyService.RaiseOnComplyDependency(new[] { _owner.GetProjectElement(args.Dependency.MasterTask),
                        _owner.GetProjectElement(args.Dependency.SlaveTask) });

                    return;
                }

                if (args.IsModified)
                {
                    // Only additions are put into the cache; a modification of a cached dependency
                    // just triggers comply.
                    if (args.IsAdded)
                    {
                        _dependencies.Add(args.Dependency);
                    }

                    if (args.Dependency.Type == DependencyType.Synchronization || _owner.PreventChanges)
                        return;

                    // For a hierarchy link the child is recomplied; for other types the master is
                    // recomplied.
                    bool isHierarhical = args.Dependency.Type == DependencyType.ParentToChild;
                    ProjectElement item = _owner.GetProjectElement(isHierarhical
                        ? args.Dependency.SlaveTask
                        : args.Dependency.MasterTask);

                    // The task exists only in the database and is not loaded, so there is nothing
                    // to recomply.
                    if (item == null) // in data base only
                        return;

                    _owner.ComplyService.RaiseOnComplyDependency(new[] { item });
                }
            }

		public IEnumerable<IDependency> GetAllLinkOrHierarhyDependencies()
		{
			// Null task filters with Or select every cached dependency whose type is a link or a
			// hierarchy.
			return GetDependencies(
				masterTask: null,
				slaveTask: null,
				msOperator: DependenciesCollection.MasterAndSlaveTaskOperator.Or,
				typePredicate: x => x.IsLinkOrHierarchy());
		}

		internal IEnumerable<IDependency> GetDependencies(Func<IDependency, bool> predicate)
		{
			return _dependencies.Where(predicate);
		}

		internal IEnumerable<IDependency> GetDependencies(
			Guid? masterTask,
			Guid? slaveTask,
			DependencyType? type,
			DependenciesCollection.MasterAndSlaveTaskOperator msOperator = DependenciesCollection.MasterAndSlaveTaskOperator.Or,
			Func<IDependency, bool> predicate = null)
		{
			return _dependencies.Where(masterTask, slaveTask, type, msOperator, predicate);
		}

		internal IEnumerable<IDependency> GetDependencies(
			Guid? masterTask,
			Guid? slaveTask,
			DependenciesCollection.MasterAndSlaveTaskOperator msOperator = DependenciesCollection.MasterAndSlaveTaskOperator.Or,
			Func<DependencyType, bool> typePredicate = null,
			Func<IDependency, bool> predicate = null)
		{
			return _dependencies.Where(masterTask, slaveTask, msOperator, typePredicate, predicate);
		}

		/// <summary>
		/// broken (bad) dependencies are links with reference to a non-existing, no longer existing object in the database (an accessible object)
		/// </summary>
		private void RemoveIncorrectDependency(ICollection<ProjectElement> items)
		{

			// Every cached dependency that touches an item is a candidate; the check below keeps
			// only those with a missing end.
			var brokenDependencies = items.SelectMany(x => 
				_dependencies.Where(x.SystemFields.Guid, x.SystemFields.Guid))
				.ToArray();

			ProjectManagementReference reference = _owner.Project.Reference;

			// Each end guid is looked up once in the project reference.
			var dependenciesShoulExist = brokenDependencies
				.SelectMany(x => new[] { x.MasterTask, x.SlaveTask })
				.Distinct()
				.ToArray();

			var allExistObjectGuids = reference
				.Find(dependenciesShoulExist)
				.SkipNulls()
				.ConvertToHashSet(x => x.SystemFields.Guid);

			// A dependency is incorrect if either its master or its slave was not found.
			var incorrectDependencies = brokenDependencies.Where(x => !allExistObjectGuids.Contains(x.MasterTask)|| !allExistObjectGuids.Contains(x.SlaveTask))
				.Select(x => x.Id)
				.ToHashSet();

			// Deleted both from the reference and from the cache, so the cache does not keep
			// entries the handler might not remove.
			DependenciesReference
				.Find(incorrectDependencies)
				.ForEach(x => x.Delete());

			_dependencies.RemoveWhere(x => incorrectDependencies.Contains(x.Id));
		}

		/// <summary>
		/// Checks, in order: both ends present, different elements, no dependency of any type
		/// already leading from master to slave, and no cycle. The cycle check depends on the type:
		/// ParentToChild uses ValidateParentChange, links use the loop search, and Synchronization
		/// skips it.
		/// </summary>
		private bool ValidateDependency(ProjectElement masterElement, ProjectElement slaveElement, DependencyType? dependencyType, bool throwOnError)
		{
			if (masterElement == null)
			{
				if (throwOnError)
					throw new ArgumentNullException("masterElement");

				return false;
			}

			if (slaveElement == null)
			{
				if (throwOnError)
					throw new ArgumentNullException("slaveElement");

				return false;
			}

			if (masterElement.SystemFields.Guid == slaveElement.SystemFields.Guid)
			{
				if (throwOnError)
					throw new InvalidOperationException(Resources.ProjectManagement.Messages.CannotCreateSelfDependency);

				return false;
			}

			// A second dependency between the same pair is refused whatever its type.
			if (GetDependencies(masterElement.SystemFields.Guid).Any(o => o.SlaveTask == slaveElement.SystemFields.Guid))
			{
				if (throwOnError)
					throw new InvalidOperationException(string.Format(Resources.ProjectManagement.Messages.DependencyAlreadyExists, masterElement, slaveElement));

				return false;
			}

			// A new parent must not make any existing link close a cycle.
			if (dependencyType == DependencyType.ParentToChild)
			{
				if (!ValidateParentChange(masterElement, slaveElement))
				{
					if (throwOnError)
						throw new InvalidOperationException(Resources.ProjectManagement.Messages.CannotCreateCycleDependency);

					return false;
				}
			}
			else if (dependencyType.IsNullOrLink())
			{
				// Only link and hierarchy edges take part in the loop search.
				var symtemDependencies = _dependencies.Where(x => x.IsLinkOrHierarchy()).ToList();
				if (!ValidateLoopAbsence(masterElement.SystemFields.Guid, slaveElement.SystemFields.Guid, symtemDependencies))
				{
					if (throwOnError)
						throw new InvalidOperationException(Resources.ProjectManagement.Messages.CannotCreateCycleDependency);

					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// A new master-&gt;slave link is refused when slave can already reach master. Marking the
		/// common ancestor as visited with All keeps the search from passing through it, so a route
		/// through the shared parent is not counted as a cycle.
		/// </summary>
		public static bool ValidateLoopAbsence(Guid masterTask, Guid slaveTask, ICollection<IDependency> managerDependencies)
		{
			Dictionary<Guid, SearchDirection> visitedNodes = new Dictionary<Guid, SearchDirection>();
			// If no common ancestor is found, Guid.Empty is what gets marked.
			visitedNodes.Add(GetCommonAncestor(masterTask, slaveTask, managerDependencies), SearchDirection.All);
			// The search starts at the slave and looks for the master.
			if (GraphPathFinder(slaveTask, masterTask, SearchDirection.All, visitedNodes, managerDependencies))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Climbs the parent chain of projectElement1 and then that of projectElement2, returning
		/// the first guid of the second chain that lies in the first. Example: A is parent of B, B
		/// of C, and A of D; for (C, D) the first chain is C, B, A, and D's parent A is found in
		/// it, so A is returned. If element2 is an ancestor of element1, element2 is returned.
		/// Guid.Empty is returned when the chains never meet.
		/// </summary>
		private static Guid GetCommonAncestor(Guid projectElement1, Guid projectElement2, ICollection<IDependency> managerDependencies)
		{
			List<Guid> ancestors = new List<Guid>();
			ancestors.Add(projectElement1);
			var masterTask = managerDependencies.FirstOrDefault(d => d.SlaveTask == projectElement1 && d.Type == DependencyType.ParentToChild);
			while (masterTask != null)
			{
				if (ancestors.Contains(masterTask.MasterTask))
					break;
				ancestors.Add(masterTask.MasterTask);
				masterTask = managerDependencies.FirstOrDefault(d => d.SlaveTask == masterTask.MasterTask && d.Type == DependencyType.ParentToChild);
			}
			// The first chain includes projectElement1 itself, so this also covers element2 being
			// element1 or one of its ancestors.
			if (ancestors.Contains(projectElement2))
				return projectElement2;
			List<Guid> ancestors2 = new List<Guid>();
			ancestors2.Add(projectElement2);
			masterTask = managerDependencies.FirstOrDefault(d => d.SlaveTask == projectElement2 && d.Type == DependencyType.ParentToChild);
			while (masterTask != null)
			{
				// Checked before the loop guard so a shared ancestor is returned even when the
				// second chain repeats.
				if (ancestors.Contains(masterTask.MasterTask))
					return masterTask.MasterTask;
				if (ancestors2.Contains(masterTask.MasterTask))
					break;
				ancestors2.Add(masterTask.MasterTask);
				masterTask = managerDependencies.FirstOrDefault(d => d.SlaveTask == masterTask.MasterTask && d.Type == DependencyType.ParentToChild);
			}

			return Guid.Empty;
		}

		/// <summary>
		/// Order matters: GraphPathFinder treats a larger value as a stronger visit, so All
		/// overrides Up.
		/// </summary>
		private enum SearchDirection
		{
			None,
			Up,
			All,
		}

		private static bool GraphPathFinder(Guid fromNode, Guid toNode, SearchDirection direction, IDictionary<Guid, SearchDirection> visitedNodes, ICollection<IDependency> managerDependencies)
		{
			// Because && binds tighter than ||, this selects hierarchy links where fromNode is the
			// child (to climb to the parent) and every dependency where fromNode is master
			// (children and outgoing links).
			foreach (var dependency in managerDependencies.Where(d => d.Type == DependencyType.ParentToChild && d.SlaveTask == fromNode || d.MasterTask == fromNode))
			{
				var isHierarchy = dependency.Type == DependencyType.ParentToChild;
				// After climbing to a parent, the search does not descend into that parent's other
				// children; it may still climb further or follow links.
				if (isHierarchy && direction == SearchDirection.Up && dependency.MasterTask == fromNode)
					continue;

				// Hierarchy edges move to the other end; links move only from master to slave.
				var nextNode = isHierarchy
					? (dependency.MasterTask == fromNode ? dependency.SlaveTask : dependency.MasterTask)
					: dependency.SlaveTask;

				if (nextNode == toNode)
					return true;

				// Reaching a node by climbing restricts it to Up; reaching it by link or by
				// descending allows All.
				var newDirection = isHierarchy && dependency.SlaveTask == fromNode
					? SearchDirection.Up
					: SearchDirection.All;

				SearchDirection prevDirection;
				// A node is explored again only when it is reached with a stronger direction than
				// before. For example, a parent first reached by climbing (Up) is explored again
				// if a link later reaches it with All, so its children are searched then.
				if (!visitedNodes.TryGetValue(nextNode, out prevDirection) || prevDirection < newDirection)
				{
					visitedNodes[nextNode] = newDirection;
					{
						if (GraphPathFinder(nextNode, toNode, newDirection, visitedNodes, managerDependencies))
							return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Checks a re-parenting on a copy of the cached edges: the child's current parent link is
		/// dropped, the new one added, and every link that crosses the boundary of the moved
		/// subtree is re-added one at a time. Each re-added link must pass ValidateLoopAbsence
		/// against the edges before it.
		/// </summary>
		private bool ValidateParentChange(ProjectElement masterElement, ProjectElement slaveElement)
		{
			var managerDependencies = _dependencies.Where(x => x.IsLinkOrHierarchy()).ToList();
			if (slaveElement.Parent != null)
			{
				//virtual remove this link
                managerDependencies.RemoveAll(d => d.SlaveTask == slaveElement.SystemFields.Guid && d.Type == DependencyType.ParentToChild);
			}
			
			DependencyWrapper newParentDependency = new DependencyWrapper();
			newParentDependency.MasterTask = masterElement.SystemFields.Guid;
			newParentDependency.SlaveTask = slaveElement.SystemFields.Guid;
			newParentDependency.Type = DependencyType.ParentToChild;
			newParentDependency.Id = Guid.NewGuid();
			managerDependencies.Add(newParentDependency);

			// The subtree is the slave and all of its descendants taken from the real cache.
			var descendants = new List<Guid>();
			GetDescendants(slaveElement.SystemFields.Guid, descendants);
			descendants.Add(slaveElement.SystemFields.Guid);

			// Links with exactly one end inside the moved subtree are the ones a new parent could
			// put into a cycle.
			var links = GetOutLinks(descendants);

			//virtual remove invalid links
			managerDependencies.RemoveAll(d => links.Contains(d));

			// Each link is checked and then added back, so later links are checked against the
			// ones already accepted.
			foreach (var link in links)
			{
				if (!ValidateLoopAbsence(link.MasterTask, link.SlaveTask, managerDependencies))
					return false;

				managerDependencies.Add(link);
			}

			return true;
		}

		/// <summary>
		/// Depth-first walk down hierarchy links; the descendants list guards against revisiting
		/// nodes.
		/// </summary>
		private void GetDescendants(Guid inspectedElement, ICollection<Guid> descendants)
		{
			foreach (var dependency in GetDependencies(inspectedElement).Where(d => d.Type == DependencyType.ParentToChild && d.MasterTask == inspectedElement))
			{
				if (!descendants.Contains(dependency.SlaveTask))
				{
					descendants.Add(dependency.SlaveTask);
					GetDescendants(dependency.SlaveTask, descendants);
				}
			}
		}

		/// <summary>
		/// Returns link-type dependencies of the given elements that have at least one end outside
		/// the set; links with both ends inside are skipped.
		/// </summary>
		private IEnumerable<IDependency> GetOutLinks(ICollection<Guid> elements)
		{
			var links = new List<IDependency>();
			foreach (var element in elements)
			{
				foreach (var dependency in GetDependencies(element).Where(d => d.Type.IsLink()))
				{
					if (!elements.Contains(dependency.SlaveTask) || !elements.Contains(dependency.MasterTask))
						links.Add(dependency);
				}
			}

			return links;
		}

		internal void LoadDependencies(Project project)
		{
			Guid[] projectsGuids;
			// Queries the reference for the project's dependencies; the filter keeps entries not
			// yet cached, along with those passing the MasterProject/SlaveProject comparison.
			var dependencies = DependenciesReference
				.FindDependencies(project, true, out projectsGuids)
				.Where(o => (object)o.MasterProject == (object)o.SlaveProject || !(_dependencies.Contains(o)))
				.ToArray();

			_dependencies.AddRange(dependencies);

			// Projects reached by the loaded dependencies that are not tracked yet are added,
			// which widens what the DependencyChanged handler accepts.
			Guid[] existProjects = projectsGuids
				.Where(p => !_projects.Any(exist => exist.SystemFields.Guid == p))
				.ToArray();

			_projects.AddRange(_owner.GetProjects(existProjects));
		}

        internal void RecalcDependenciesDelays(
			Project project,
			SelroLia.DOCs.Model.References.Units.Unit oldUnit,
            bool planInDaysChanged
        )
		{
			// Only projects managed by this owner are recalculated.
			if (project == null || !_owner.ContainsProject(project))
				return;

			_owner.RunOperationWithPreventingChanges(() =>
				RecalcDependenciesDelaysImpl(
					project,
					oldUnit,
                    planInDaysChanged
                ));
		}

		private void RecalcDependenciesDelaysImpl(Project project, SelroLia.DOCs.Model.References.Units.Unit oldUnit, bool planInDaysChanged)
		{
			if (project == null)
				return;

			var reference = project.Reference;

			// Recalculation is skipped entirely if this unit or its Coefficient is missing.
			var dayUnit = reference.Connection.References.Units.Find(_dayUnitId);
			if (dayUnit?.Coefficient == null)
				return;

			// Selects stored dependencies mastered in this project that use a delay and have a
			// link type.
			using (var filter = new Filter(DependenciesReference.ParameterGroup))
			{
				filter.Terms.AddTerm(
					DependenciesReference.ParameterGroup.OneToOneParameters.Find(DependencyObject.FieldKeys.MasterProject),
					ComparisonOperator.Equal,
					project.SystemFields.Guid);

				filter.Terms.AddTerm(
					DependenciesReference.ParameterGroup.OneToOneParameters.Find(DependencyObject.FieldKeys.UseDelay),
					ComparisonOperator.Equal,
					true);

				filter.Terms.AddTerm(
					DependenciesReference.ParameterGroup.OneToOneParameters.Find(DependencyObject.FieldKeys.DependencyType),
					ComparisonOperator.IsOneOf,
					DependencyTypeExt.GetLinkTypes().ToArray());

				var dependencies = DependenciesReference.Find(filter).OfType<DependencyObject>();

				// Read once before the parallel loop so every dependency uses the same setting.
				var useDependencyDelayRange = DependenciesReference.CanUseDelayRange;

				// Dependencies are processed in parallel; each iteration reads the master element
				// and changes only its own dependency.
				System.Threading.Tasks.Parallel.ForEach(dependencies, dependency =>
				{
					if (!(reference.Find(dependency.MasterTask.Value) is ProjectElement masterElement))
						return;

					if (!(reference.Find(dependency.SlaveTask.Value) is ProjectElement slaveElement))
						return;

					var workTimeManager = masterElement.WorkTimeManager;
					// Without a work-time calendar on the master, the delay cannot be converted,
					// so the dependency is left unchanged.
					if (workTimeManager == null || workTimeManager.IsEmpty)
						return;

					// StartToFinish and FinishToFinish measure from the master's end date;
					// StartToStart and FinishToStart measure from its start date; any other type
					// is skipped.
					DateTime date;
					if ((DependencyType)dependency.DependencyType.Value == DependencyType.StartToFinish ||
						(DependencyType)dependency.DependencyType.Value == DependencyType.FinishToFinish)
					{
						date = masterElement.EndDate.Value;
					}
					else if ((DependencyType)dependency.DependencyType.Value == DependencyType.StartToStart ||
							(DependencyType)dependency.DependencyType.Value == DependencyType.FinishToStart)
					{
						date = masterElement.StartDate.Value;
					}
					else
						return;

					IDependency d = dependency;
					var planInDays = project.PlanInDays.Value;

                    var mode =
                        project.PlanInDaysCalculationMode;

					// When planning in days, delays are stored as a count of plan steps; otherwise
					// they are stored as a time span.
					if (planInDays)
					{
						var _minDelayInStep = 0;
						var _maxDelayInStep = 0;

						// If the plan-in-days setting has just changed, the step counts are
						// derived from the time-based delays; otherwise the existing step counts
						// are converted from oldUnit to the current PlanStepUnit.
						if (planInDaysChanged)
						{
							_minDelayInStep = WorkTimeCalculator.CalculateDelay(
								date,
								d.MinDelay, mode,
								project.PlanStepUnit,
								workTimeManager);

							_maxDelayInStep = WorkTimeCalculator.CalculateDelay(
								date,
								d.MaxDelay, mode,
								project.PlanStepUnit,
								workTimeManager);
						}
						else
						{
							_minDelayInStep = WorkTimeCalculator.CalculateDelay(
								date,
								d.MinDelayInStep, mode,
								oldUnit, project.PlanStepUnit,
								workTimeManager);

							_maxDelayInStep = WorkTimeCalculator.CalculateDelay(
								date,
								d.MaxDelayInStep, mode,
								oldUnit, project.PlanStepUnit,
								workTimeManager);
						}

						// The dependency is only modified when a recalculated value differs from
						// the stored one.
						bool recalcMinDelayInStep = d.MinDelayInStep != _minDelayInStep;
						bool recalcMaxDelayInStep = d.MaxDelayInStep != _maxDelayInStep;

						if (recalcMinDelayInStep || recalcMaxDelayInStep)
						{
							dependency.Modify(x =>
							{
								// Without delay ranges, only the single DelayInDays field is
								// written, and it takes the minimum value.
								if (!useDependencyDelayRange)
								{
									x.DelayInDays.Value = _minDelayInStep;
									return;
								}

								if (recalcMinDelayInStep)
								{
									x.MinDelayInStep.Value = _minDelayInStep;
								}

								if (recalcMaxDelayInStep)
								{
									x.MaxDelayInStep.Value = _maxDelayInStep;
								}
							});
						}
					}
					else
					{

						// Step counts held in oldUnit are converted back to time spans against the
						// master's work time.
						var minDelay = WorkTimeCalculator.CalculateDelay(
							date,
							d.MinDelayInStep,
							mode,
							oldUnit,
							workTimeManager);

						var maxDelay = WorkTimeCalculator.CalculateDelay(
							date,
							d.MaxDelayInStep,
							mode,
							oldUnit,
							workTimeManager);

						bool recalcMinDelay = d.MinDelay != minDelay;
						bool recalcMaxDelay = d.MaxDelay != maxDelay;

						if (recalcMinDelay || recalcMaxDelay)
						{
							dependency.Modify(x =>
							{
								if (!useDependencyDelayRange)
								{
									// Stored as ticks; without ranges, only the single Delay field
									// is written, from the minimum.
									x.Delay.Value = minDelay.Ticks;
									return;
								}

								if (recalcMinDelay)
								{
									x.MinDelay.Value = minDelay.Ticks;
								}

								if (recalcMaxDelay)
								{
									x.MaxDelay.Value = maxDelay.Ticks;
								}
							});
						}
					}
				});
			}
		}

		internal bool VerifyLinkDependencies(ProjectElement projectElement)
		{
			// Returns false without doing anything when there is no element or the dependencies
			// parameter group is not in normal activity status.
			if (projectElement == null || DependenciesReference.ParameterGroup.ActivityStatus != GroupActivityStatus.Normal)
				return false;

			// Fresh stored dependencies of the element, compared below by Id with the cached links
			// in which it is master or slave.
			List<IDependency> reloadDependencies = DependenciesReference
				.FindDependencies(projectElement.SystemFields.Guid, false).ToList<IDependency>();
			List<IDependency> cashedDependencies = _dependencies.Where(
				projectElement.SystemFields.Guid,
				projectElement.SystemFields.Guid,
				DependenciesCollection.MasterAndSlaveTaskOperator.Or,
				type => type.IsLink()).ToList();

			// Both queries are lazy, but they read only the two lists, so changing _dependencies
			// in the loops does not alter their results.
			var added = reloadDependencies.Where(rd => !cashedDependencies.Any(cd => cd.Id == rd.Id));
			var removed = cashedDependencies.Where(cd => !reloadDependencies.Any(rd => cd.Id == rd.Id));

			// The opposite end of each added or removed dependency is collected once, skipping
			// ends that are not loaded.
			List<ProjectElement> itemsToComply = new List<ProjectElement>();

			foreach (var dependency in added)
			{
				_dependencies.Add(dependency);

				ProjectElement item = _owner.GetProjectElement(
					dependency.MasterTask == projectElement.SystemFields.Guid
						? dependency.SlaveTask
						: dependency.MasterTask);

				if (item != null && !itemsToComply.Any(el => el.SystemFields.Guid == item.SystemFields.Guid))
					itemsToComply.Add(item);
			}

			foreach (var dependency in removed)
			{
				_dependencies.Remove(dependency);

				ProjectElement item = _owner.GetProjectElement(
					dependency.MasterTask == projectElement.SystemFields.Guid
						? dependency.SlaveTask
						: dependency.MasterTask);

				if (item != null && !itemsToComply.Any(el => el.SystemFields.Guid == item.SystemFields.Guid))
					itemsToComply.Add(item);
			}

			// Returns true only when the cache changed; in that case the element itself is also
			// recomplied with its neighbours.
			bool changed = added.Any() || removed.Any();
			if (changed)
			{
				itemsToComply.Add(projectElement);

                _owner.ComplyService.RaiseOnComplyDependency(itemsToComply.ToArray());
            }
			
			return changed;
		}
    }
}
