/*
 * Marks a structure group as the children level of a hierarchy, using the "$Children" prefix with
 * the add and remove command locks off. Both AppendToPath overloads ignore their group, direction
 * and item arguments and always pass the Children direction with an empty item to the base class.
 */
namespace SelroLia.DOCs.Model.ObjectStructure
{
    public class ChildrenObjectsStructure : StructureGroupType
    {
        public override bool? ShowAddCommandLock => false;
        public override bool? ShowRemoveCommandLock => false;
        protected override string Prefix => "$Children";
        public override bool IsLinkOrParameterGroup => false;
        public override StructureGroupTypes Type => StructureGroupTypes.Children;

        public override string AppendToPath(string path, StructureGroup structureGroup)
        {
            return AppendToPath(path, HierarchyDirections.Children, string.Empty);
        }

        public override string AppendToPath(string path, HierarchyDirections hierarchyDirection, string pathItem)
        {
            return base.AppendToPath(path, HierarchyDirections.Children, string.Empty);
        }
    }
}
