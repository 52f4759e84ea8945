/*
 * Edits the parts held by an object that supports an assembly node, in the main context or in a
 * design context. Creating or linking a node first clears the existing parts, then rebuilds them.
 * AddParts either attaches the parts' links directly or re-creates each part under the node and
 * then removes the originals through RemoveParts. SynchronizeParts makes the held parts match a
 * node's child links by Guid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.Model.Technology.Common.Interfaces;

namespace SelroLia.Model.Technology.AssemblyNodeSupporting
{
	public class CommonAssemblyNodeSupportingService
	{
		public void CreateAssemblyNode(ISupportAssemblyNode assemblyNodeSupportingObject, Guid assemblyNodeTypeGuid, string name, string denotation, IGetProducedProductStrategy producedProductStrategy)
		{
			// Parts are cleared before the node is created, so parts from an earlier node are not
			// kept alongside the new one.
			assemblyNodeSupportingObject.ClearParts();
            assemblyNodeSupportingObject.CreateAssemblyNode(assemblyNodeTypeGuid, name, denotation, producedProductStrategy);
		}

        public void AddParts(ISupportAssemblyNode assemblyNodeSupportingObject, ICollection<ICompositionObject> parts, DesignContextObject designContext)
        {
            // If there is no node, or the node has no core object, the parts' own links are
            // attached as they are and nothing is removed.
            if (assemblyNodeSupportingObject.GetAssemblyNode()?.GetCoreObject() == null)
            {
                assemblyNodeSupportingObject.AddParts(parts.Select(p => p.Link));
                return;
            }
            foreach (var part in parts)
            {
                // Each part gets a new link under the node, filled from the part's original link,
                // and is then added; the originals are removed afterwards in one batch.
                var link = assemblyNodeSupportingObject.AddPartToAssemblyNode(part);
                link.Link.UpdateFromLink(part.Link.Link, true);
                assemblyNodeSupportingObject.AddPart(link);
            }
            RemoveParts(parts, designContext);
        }

		public void LinkAssemblyNode(ISupportAssemblyNode assemblyNodeSupportingObject, IAssemblyNodeInfo assemblyNodeInfo)
		{
			assemblyNodeSupportingObject.LinkAssemblyNode(assemblyNodeInfo);
			// Parts are cleared between linking and loading, so the loaded list holds only the
			// newly linked node's parts.
			assemblyNodeSupportingObject.ClearParts();
			assemblyNodeSupportingObject.LoadPartsFromAssemblyNode();
		}

        public void SynchronizeParts(ISupportAssemblyNode assemblyNodeSupportingObject, ICompositionObject assemblyNode)
        {
            // With a null node, every part is cleared and nothing else happens.
            if(assemblyNode == null)
            {
                assemblyNodeSupportingObject.ClearParts();
                return;
            }
            // Both lists are materialized so they can be indexed. Each lookup is linear, so the
            // cost grows with the product of the two sizes. Example: node links A and B with held
            // parts B and C add A and delete C.
            var materialsInNode = assemblyNode.GetComplexHierarchyLinksToChildren().ToList();
            var materialsInChange = assemblyNodeSupportingObject.GetCompositionObjects().ToList();
            foreach (var material in materialsInNode)
            {
                var searchResult = -1;
                for (int i = 0; i < materialsInChange.Count; i++)
                {
                    if (materialsInChange[i].Guid == material.Guid)
                    {
                        searchResult = i;
                        break;
                    }
                }

                if (searchResult < 0)
                {
                    assemblyNodeSupportingObject.AddPart(material);
                }
            }
            foreach (var material in materialsInChange)
            {
                var searchResult = -1;
                for (int i = 0; i < materialsInNode.Count; i++)
                {
                    if (materialsInNode[i].Guid == material.Guid)
                    {
                        searchResult = i;
                        break;
                    }
                }

                if (searchResult < 0)
                {
                    assemblyNodeSupportingObject.DeletePart(material);
                }
            }
        }

        /// <summary>
        /// Only NomenclatureHierarchyLink instances are kept, and other link types are ignored. A
        /// null design context sends the links to main-context removal.
        /// </summary>
        public void RemoveParts(IEnumerable<ICompositionObject> materialObjects, DesignContextObject designContext)
        {
            var allSelectedLinks = materialObjects
                .Select(m => m.Link.Link)
                .OfType<NomenclatureHierarchyLink>()
                .ToList();
            if(designContext == null)
            {
                RemoveFromMainContext(allSelectedLinks);
            }
            else
            {
                RemoveFromOtherContext(allSelectedLinks, designContext);
            }
        }

        private void RemoveFromOtherContext(List<NomenclatureHierarchyLink> allSelectedLinks,
            DesignContextObject designContext)
        {
            // A positive DesignContextId marks a design-context link and zero marks a main-context
            // link; negative ids fall into neither list.
            var linksToDesignContextForSubstitution = allSelectedLinks
                .Where(l => l.SystemFields.DesignContextId > 0)
                .Cast<ComplexHierarchyLink>()
                .ToList();
            var linksToMainContextForSubstitution = allSelectedLinks
                .Where(l => l.SystemFields.DesignContextId == 0)
                .Cast<ComplexHierarchyLink>()
                .ToList();
            // The main-context counterparts of the design-context links are fetched before those
            // links' changes are deleted, and they are then substituted together with the other
            // main-context links.
            linksToMainContextForSubstitution.AddRange(
                DesignContextObject.GetLinksFromMainContext(linksToDesignContextForSubstitution, false)
            );
            designContext.DeleteChanges(linksToDesignContextForSubstitution);
            if (linksToMainContextForSubstitution.Any())
            {
                Reference.EndChanges(designContext.Substitute(linksToMainContextForSubstitution, true).OfType<NomenclatureHierarchyLink>());
            }
        }

        private void RemoveFromMainContext(List<NomenclatureHierarchyLink> allSelectedLinks)
        {
            // Only main-context links are deleted here; links with any other DesignContextId are
            // left untouched.
            Reference.Delete(
                allSelectedLinks
                    .Where(l => l.SystemFields.DesignContextId == 0)
                    .ToList()
            );
        }
    }
}
