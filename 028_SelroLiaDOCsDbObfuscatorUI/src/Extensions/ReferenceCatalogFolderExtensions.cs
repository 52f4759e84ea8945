/*
 * Converts catalog folders, catalog items, parameter groups and parameters into ReferenceInfoNode
 * objects for a tree, copying the id, guid and caption and setting the node kind. Folder,
 * reference and parameter-group nodes get an empty child list so that other nodes can be attached
 * to them later; link and parameter nodes are left with no list. This matches
 * ReferenceInfoNode.ConnectToParent, which refuses link and parameter parents and adds to the
 * parent's Children list.
 */
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DbObfuscatorUI.Common;
using SelroLia.DOCs.DbObfuscatorUI.Models;

namespace SelroLia.DOCs.DbObfuscatorUI.Extensions
{
    public static class ReferenceCatalogFolderExtensions
    {
        public static ReferenceInfoNode ToReferenceInfoNode(this ReferenceCatalogFolder referenceCatalogFolder)
            => new ReferenceInfoNode
            {
                Id = referenceCatalogFolder.Key.Id,
                Guid = referenceCatalogFolder.Key.Guid,
                Name = referenceCatalogFolder.Name,
                TreeNodeType = TreeNodeType.Folder,
                Children = new System.Collections.Generic.List<ReferenceInfoNode>()
            };

        /// <summary>
        /// A reference node takes the item's group id and guid as its identity, not a key of the
        /// item, and uses the caption as its name.
        /// </summary>
        public static ReferenceInfoNode ToReferenceInfoNode(this ReferenceCatalogItem referenceCatalogItem)
            => new ReferenceInfoNode
            {
                Id = referenceCatalogItem.GroupId,
                Guid = referenceCatalogItem.GroupGuid,
                Name = referenceCatalogItem.Caption,
                TreeNodeType = TreeNodeType.Reference,
                Children = new System.Collections.Generic.List<ReferenceInfoNode>()
            };

        /// <summary>
        /// A parameter group treated as a group becomes a container node that can hold children.
        /// </summary>
        public static ReferenceInfoNode ToReferenceInfoNodeGroup(this ParameterGroup parameterGroup)
        {
            var referenceInfoNode = CreateNodeFromParameterGroup(parameterGroup, TreeNodeType.ParameterGroup);
            referenceInfoNode.Children = new System.Collections.Generic.List<ReferenceInfoNode>();

            return referenceInfoNode;
        }

        /// <summary>
        /// The same parameter group treated as a link gets no child list, because links are leaves
        /// in the tree.
        /// </summary>
        public static ReferenceInfoNode ToReferenceInfoNodeLink(this ParameterGroup parameterGroup)
        {
            var referenceInfoNode = CreateNodeFromParameterGroup(parameterGroup, TreeNodeType.Link);
            
            return referenceInfoNode;
        }

        /// <summary>
        /// Parameters are leaves, so Children stays null.
        /// </summary>
        public static ReferenceInfoNode ToReferenceInfoNode(this ParameterInfo parameterInfo)
            => new ReferenceInfoNode
            {
                Id = parameterInfo.Key.Id,
                Guid = parameterInfo.Key.Guid,
                Name = parameterInfo.Caption,
                TreeNodeType = TreeNodeType.Parameter
            };


        /// <summary>
        /// Shared by the group and link conversions; only the node kind differs between them.
        /// </summary>
        private static ReferenceInfoNode CreateNodeFromParameterGroup(ParameterGroup parameterGroup, TreeNodeType treeNodeType)
            => new ReferenceInfoNode
            {
                Id = parameterGroup.Key.Id,
                Guid = parameterGroup.Key.Guid,
                Name = parameterGroup.Caption,
                TreeNodeType = treeNodeType,
            };
    }
}
