/*
 * Keeps one PredefinedResourcesService per project in a static dictionary keyed by the project's
 * Guid, with no locking. Add creates a service only if that Guid has none, and Get returns null
 * for a null or unknown project. ClearAllPredefinedResourcesService clears every service but
 * leaves it registered.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.References.ProjectManagement;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
	public static class PredefinedResourcesServiceFactory
	{
		private static readonly Dictionary<Guid, PredefinedResourcesService> _caches = new Dictionary<Guid, PredefinedResourcesService>();

		public static PredefinedResourcesService GetPredefinedResourcesService(Project project)
		{
			if (project == null)
			{
				return null;
			}

			// TryGetValue leaves rez null when the Guid is absent.
			_caches.TryGetValue(project.SystemFields.Guid, out var rez);
			return rez;
		}

		public static void AddPredefinedResourcesService(ProjectManager projectManager)
		{
			if (projectManager == null || _caches.ContainsKey(projectManager.Project.SystemFields.Guid))
			{
				return;
			}

			_caches[projectManager.Project.SystemFields.Guid] = new PredefinedResourcesService(projectManager);
		}

		public static void RemovePredefinedResourcesService(Project project)
		{
			if (project == null || !_caches.ContainsKey(project.SystemFields.Guid))
			{
				return;
			}

			_caches.Remove(project.SystemFields.Guid);
		}

		public static void ClearAllPredefinedResourcesService()
		{
			_caches.ForEach(x =>
			{
				x.Value.Clear();
			});
		}
	}
}
