/*
 * Gives one resources manager a view of shared project storage. Its visible-area set holds the
 * project ids the manager may see, and lookups are narrowed to that set before ProjectsStorage is
 * asked. Projects are mapped to resources-used ids, and those records are then loaded from
 * UsedResourcesStorage. An optional ProjectsFilter narrows the visible ids further, and Init,
 * AddProject and Clear record or release this manager's usage in the shared storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.ResourcesUsed;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
	internal sealed class ProjectsService
	{
		private readonly ProjectsStorage _storage;
		private readonly UsedResourcesStorage _usedResourcesStorage;
		private readonly int _resourcesManagerId;
		private readonly VisibleAreaStorage _projects;

		internal ProjectsService(ProjectsStorage storage, UsedResourcesStorage usedResourcesStorage, VisibleAreaStorage projectsResourcesVisibleArea, int resourcesManagerId)
		{
			this._storage = storage;
			this._usedResourcesStorage = usedResourcesStorage;
			this._projects = projectsResourcesVisibleArea;
			this._resourcesManagerId = resourcesManagerId;
		}


		/// <summary>
		/// Null means no filter; an empty set hides every project in ProjectsMatchingFilter.
		/// </summary>
		public HashSet<int> ProjectsFilter { get; set; }
		
		internal List<ReferenceObject> ProjectsMatchingFilter
		{
			get
			{
				IEnumerable<int> projects;
				if (this.ProjectsFilter != null)
				{
					projects = this._projects.Where(this.ProjectsFilter.Contains);
				}
				else
				{
					var tmp = this._projects;
					projects = tmp;
				}
				
				return projects.Select(this._storage.GetProjectById).SkipNulls().ToList();
			}
		}

		/// <summary>
		/// True only when a filter is set and some visible project lies outside it: visible {1,2}
		/// with filter {1,2,3} gives false, and with filter {1} gives true.
		/// </summary>
		public bool IsProjectFilterActive
		{
			get
			{
				return this.ProjectsFilter != null && this._projects.Except(this.ProjectsFilter).Any();
			}
		}

		internal List<int> UsedRusIds
		{
			get
			{
				return this._projects.SelectMany(this._storage.GetRuIdByProjectId).ToList();
			}
		}

		public List<ReferenceObject> ProjectsUsed
		{
			get
			{
				return this.Projects.Where(x => this._storage.IsProjectHasResources(x)).Distinct().ToList();
			}
		}

		public List<ReferenceObject> Projects
		{
			get
			{
				return this._projects.Select(x => this._storage.GetProjectById(x)).SkipNulls().ToList();
			}
		}

		internal void Init() 
		{
				this._storage.AddUsage(this._projects, this._resourcesManagerId);
		}

		/// <summary>
		/// With no filter, this returns the used ids of all visible projects; otherwise only those
		/// of visible projects in the filter, with repeats removed by the set.
		/// </summary>
		internal HashSet<int> GetRuIdsFilteredByProjectFilter()
		{
			if (this.ProjectsFilter == null)
			{
				return this.UsedRusIds.ToHashSet();
			}
			return this._projects.Where(d => this.ProjectsFilter.Contains(d)).SelectMany(d => this._storage.GetRuIdByProjectId(d)).ToHashSet();
		}

		internal void Clear()
		{
			this._storage.Clear(this._resourcesManagerId);
		}

		/// <summary>
		/// Shared storage records the projects under this manager's id before they become visible
		/// here.
		/// </summary>
		internal void AddProject(params ReferenceObject[] projects)
		{
			this._storage.Add(this._resourcesManagerId, projects);
			projects.ForEach(x =>
			{
				this._projects.Add(x.SystemFields.Id);
			});
		}

		internal void SetProjectForRu(ResourcesUsedReferenceObject ru, ReferenceObject project)
		{
			this.SetProjectFoRuId(ru.SystemFields.Id, project);
		}

		internal void SetProjectFoRuId(int ruId, ReferenceObject project)
		{
			// A project that is not yet visible is added first, so the link below points to a
			// project this manager can see.
			var pId = project.SystemFields.Id;
			if (!this._projects.Contains(pId))
			{
				this.AddProject(project);
			}

			this._storage.SetProjectFoRuId(ruId, pId);
		}

		internal void DeleteRuById(int ruId)
		{
			this._storage.DeleteRuById(ruId);
		}
		
		/// <summary>
		/// Returns the stored instance when the id is already visible; otherwise registers the
		/// argument and returns it.
		/// </summary>
		internal ReferenceObject GetOrAddProject(ReferenceObject project)
		{
			var rez = this.GetProjectById(project.SystemFields.Id);
			if (rez != null)
			{
				return rez;
			}

			this.AddProject(project);

			return project;
		}

		internal ReferenceObject GetOrDefaultProject(ReferenceObject project)
		{
			var rez = this.GetProjectById(project.SystemFields.Id);
			if (rez != null)
			{
				return rez;	
			}
			
			return project;
		}
		public List<ResourcesUsedReferenceObject> GetRUbyProject(ProjectElement project)
		{
			var ruIds = this._storage.GetRuIdByProjectId(project).ToArray();
			
			return this._usedResourcesStorage.GetRusByIds(ruIds);
		}

		public List<ResourcesUsedReferenceObject> GetRUbyProjectWithChildren(ProjectElement project)
		{
			return this._usedResourcesStorage.GetRusByIds(this.GetRuIdbyProjectWithChildren(project).ToArray());
		}

		/// <summary>
		/// Collects ids for the project and every descendant loaded by RecursiveLoad.
		/// </summary>
		private IEnumerable<int> GetRuIdbyProjectWithChildren(ProjectElement project)
		{
			return ((ReferenceObject)project).Children.RecursiveLoad().Concat(project).SelectMany(x => this._storage.GetRuIdByProjectId(x));
		}

		/// <summary>
		/// Filters the given list in memory instead of loading records from UsedResourcesStorage;
		/// the hash set keeps each membership check constant time.
		/// </summary>
		public List<ResourcesUsedReferenceObject> GetRUbyProjectWithChildren(ProjectElement project, List<ResourcesUsedReferenceObject> resourcesUsed)
		{
			var ruIds = this.GetRuIdbyProjectWithChildren(project).ToHashSet();
			return resourcesUsed.Where(ru => ruIds.Contains(ru.SystemFields.Id)).ToList();
		}

		public List<ResourcesUsedReferenceObject> GetRUbyProjectWithChildren(ReferenceObject project)
		{
			var ruIds = project.Children.RecursiveLoad().Concat(project).SelectMany(x => this._storage.GetRuIdByProjectId(x)).ToArray();
			return this._usedResourcesStorage.GetRusByIds(ruIds);
		}
		
		public List<ResourcesUsedReferenceObject> GetRuByProjectsId(IEnumerable<int> pIds)
		{
			var ruIds = pIds.SelectMany(x => this._storage.GetRuIdByProjectId(x)).ToArray();
			return this._usedResourcesStorage.GetRusByIds(ruIds);
		}

		
		/// <summary>
		/// Returns null for ids outside the visible area, even if shared storage holds them.
		/// </summary>
		internal ReferenceObject GetProjectById(int projectId)
		{
			if (this._projects.Contains(projectId))
			{
				return this._storage.GetProjectById(projectId);
			}

			return null;
		}

		/// <summary>
		/// The Guid lookup goes to shared storage first, and the result is then checked against the
		/// visible area by its int id.
		/// </summary>
		internal ProjectElement GetProjectById(Guid projectId)
		{
			if (this._storage.GetProjectById(projectId) is ProjectElement h && this._projects.Contains(h.SystemFields.Id))
			{
				return h;
			}

			return null;
		}
		
		/// <summary>
		/// These pass straight to shared storage without checking the visible area.
		/// </summary>
		public ReferenceObject GetProjectByRu(ResourcesUsedReferenceObject resourceUsed)
		{		
			return this._storage.GetProjectByRu(resourceUsed);
		}

		public int GetProjectIdByRu(ResourcesUsedReferenceObject resourceUsed)
		{		
			return this._storage.GetProjectIdByRu(resourceUsed);
		}
			
		public bool ContainsProject(ProjectElement project)
		{
			
			if ((ReferenceObject)project == null)
			{
				return false;
			}
			
			return this._projects.Contains(project.SystemFields.Id);
		}

		/// <summary>
		/// Keeps visible projects with at least one linked resources-used id, maps each to its
		/// Project, drops duplicates and returns only the roots via GetRoots.
		/// </summary>
		internal List<ReferenceObject> GetRootProjectsUsed()
		{
			return this._projects
						   .Where(x => this._storage.GetRuIdByProjectId(x).Any())
						   .Select(x => this._storage.GetProjectById(x))
						   .OfType<ProjectElement>()
						   .Select(p => p.Project)
						   .OfType<ReferenceObject>()
						   .Distinct()
						   .GetRoots();
		}
		
		internal List<ReferenceObject> GetRootProjects()
		{
			return this._projects
				.Select(x => this._storage.GetProjectById(x))
				.OfType<ProjectElement>()
				.Select(p => p.Project)
				.OfType<ReferenceObject>()
				.Distinct()
				.GetRoots();
		}


	}
}
