/*
 * Structure group type for complex hierarchy links. Its path item combines the
 * "$ComplexHierarchyLink:" prefix, the hierarchy direction taken from the group's settings and the
 * group id, and the type counts as a link or parameter group.
 */
using System;

namespace SelroLia.DOCs.Model.ObjectStructure
{
    public class ComplexHierarchyLinkStructure : StructureGroupType
    {
        public override bool IsLinkOrParameterGroup => true;
        protected override string Prefix => "$ComplexHierarchyLink:";
        public override StructureGroupTypes Type => StructureGroupTypes.ComplexHierarchyLink;

        public override string AppendToPath(string path, StructureGroup structureGroup)
        {
            // A group whose settings hold HierarchyDirections.None makes the override below throw.
            return AppendToPath(path, structureGroup.GroupSettings.HierarchyDirection, structureGroup.GroupId.ToString());
        }

        /// <summary>
        /// The direction must be defined, because it becomes part of the path. None throws
        /// ArgumentException.
        /// </summary>
        public override string AppendToPath(string path, HierarchyDirections hierarchyDirection, string pathItem)
        {
            if (hierarchyDirection == HierarchyDirections.None)
                throw new ArgumentException();

            return base.AppendToPath(path, hierarchyDirection, pathItem);
        }

    }
}
