/*
 * Tells whether a project element matches a style-settings element type. It checks the element's
 * class, whether it has children and its marker flag.
 */
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.Styles;

namespace SelroLia.DOCs.Model.Styles.Settings
{
    static class ProjectElementTypeExt
    {
        public static bool Match(this ProjectElementType projectElementType, ProjectElement projectElement)
        {
            // A null element matches only the general ProjectElement type.
            if (((ReferenceObject)projectElement) == null)
                return projectElementType == ProjectElementType.ProjectElement;

            switch (projectElementType)
            {
                case ProjectElementType.ControlPoint:
                    return projectElement is ControlPointReferenceObject;

                case ProjectElementType.ProjectElement:
                    return true;

                case ProjectElementType.SimpleTask:
                    // A task with no children counts as simple; the ComplexTask case below is the
                    // same test with children present.
                    return projectElement.Class.IsTask && !((ReferenceObject)projectElement).HasChildren;

                case ProjectElementType.ComplexTask:
                    return projectElement.Class.IsTask && ((ReferenceObject)projectElement).HasChildren;

                case ProjectElementType.Project:
                    return projectElement.Class.IsProject;

                case ProjectElementType.Marker:
                    // IsMarker is cast to bool, so its value must be a bool.
                    return (bool)projectElement.IsMarker;

                case ProjectElementType.Special:
                    return true;
            }

            // Enum values without a case never match.
            return false;
        }
    }
}
