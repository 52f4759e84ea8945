/*
 * Extension methods that answer which relation directions a RecursiveLoadDirection value asks to
 * load. Each test uses HasFlag, so it is true only when every bit of the named member is set in
 * the value.
 */
namespace SelroLia.DOCs.Model.References
{
    public static class RecursiveLoadDirectionExtensions
    {
        public static bool HasChildren(this RelationLoadSettings.RecursiveLoadDirection loadDirection)
        {
            // True for Children, ChildrenParents or ChildrenOneLevel, so a one-level request also
            // answers true here; HasChildrenOneLevel tells the two apart.
            return loadDirection.HasFlag(RelationLoadSettings.RecursiveLoadDirection.Children) 
                || loadDirection.HasFlag(RelationLoadSettings.RecursiveLoadDirection.ChildrenParents)
                || loadDirection.HasFlag(RelationLoadSettings.RecursiveLoadDirection.ChildrenOneLevel);
        }

        public static bool HasParents(this RelationLoadSettings.RecursiveLoadDirection loadDirection)
        {
            // Mirrors HasChildren on the parent side, so ChildrenParents answers true in both.
            return loadDirection.HasFlag(RelationLoadSettings.RecursiveLoadDirection.Parents) 
                || loadDirection.HasFlag(RelationLoadSettings.RecursiveLoadDirection.ChildrenParents)
                || loadDirection.HasFlag(RelationLoadSettings.RecursiveLoadDirection.ParentsOneLevel);
        }

        public static bool HasChildrenOneLevel(this RelationLoadSettings.RecursiveLoadDirection loadDirection)
        {
            // Whenever this is true, HasChildren is true as well.
            return loadDirection.HasFlag(RelationLoadSettings.RecursiveLoadDirection.ChildrenOneLevel);
        }

        public static bool HasParentsOneLevel(this RelationLoadSettings.RecursiveLoadDirection loadDirection)
        {
            // Whenever this is true, HasParents is true as well.
            return loadDirection.HasFlag(RelationLoadSettings.RecursiveLoadDirection.ParentsOneLevel);
        }
    }
}
