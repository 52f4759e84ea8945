/*
 * Holds the state of one resource manager: a lock, three visible-area stores, and a starting point
 * that is either one project or a resources list, with the other left null.
 */
using System.Collections.Generic;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.ProjectResources;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
	internal sealed class ResourceManagerState
	{
		public readonly int ResourcesManagerId;
		public readonly ProjectElement StartProject;
		public readonly List<ProjectResourcesReferenceObject> StartResourcesList;
		public readonly object Lock = new object();
		public readonly VisibleAreaStorage ResourcesVisibleArea = new VisibleAreaStorage();
		public readonly VisibleAreaStorage UsedResourcesVisibleArea = new VisibleAreaStorage();
		public readonly VisibleAreaStorage ProjectsVisibleArea = new VisibleAreaStorage();

		public ResourceManagerState(ProjectElement startProject)
		{
			StartProject = startProject;
			// The id is the hash of the project guid, so two states for the same project get the
			// same id.
			ResourcesManagerId = StartProject.SystemFields.Guid.GetHashCode();
		}
		public ResourceManagerState(List<ProjectResourcesReferenceObject> startResourcesList)
		{
			StartResourcesList = startResourcesList;
			// A list's hash is the default reference-based one, so only the same list instance
			// gives this id again.
			ResourcesManagerId = StartResourcesList.GetHashCode();
		}
	}
}
