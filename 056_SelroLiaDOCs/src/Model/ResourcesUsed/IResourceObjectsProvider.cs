/*
 * Declares how resource trees are loaded and what may be done with their nodes. A tree's roots
 * come from either a project element or a project resource, and GetChildren expands one node; all
 * three loading calls take a CancellationToken. The Can methods answer, node by node, whether a
 * node may be created, edited or deleted, or whether its value for a planning category may be
 * edited. GetReferenceObject maps a node to a ReferenceObject.
 */
using System.Collections.Generic;
using System.Threading;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.ResourcesUsed;
using SelroLia.DOCs.References.PlanningCategories;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.ProjectResources;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
    public interface IResourceObjectsProvider
    {
        List<ResourceObject> GetRootObjects(ResourcesManager resourcesManager, ProjectElement projectElement, CancellationToken cancellationToken);

        List<ResourceObject> GetRootObjects(ResourcesManager resourcesManager, ProjectResourcesReferenceObject resource, CancellationToken cancellationToken);

        List<ResourceObject> GetChildren(ResourceObject parent, CancellationToken cancellationToken);

        ReferenceObject GetReferenceObject(ResourceObject resourceObject);

        bool CanCreate(ResourceObject resourceObject, ResourceType resourceType);

        bool CanEditValue(ResourceObject resourceObject, PlanningCategory category);

        bool CanEdit(ResourceObject resourceObject);

        bool CanDelete(ResourceObject resourceObject);
    }
}
