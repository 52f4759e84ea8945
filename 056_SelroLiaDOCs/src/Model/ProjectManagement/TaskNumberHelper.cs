/*
 * Builds and checks hierarchical task numbers such as 2.3.4, where each part is an element's order
 * under its parent. A number is generated for non-project elements and for projects nested under a
 * project element. Validation accepts dot-separated integers. The parent test checks that one
 * number is a dot-delimited prefix of another.
 */
namespace SelroLia.DOCs.Model.ProjectManagement
{
    using System.Linq;

    using SelroLia.DOCs.References.ProjectManagement;

    public static class TaskNumberHelper
    {
        public static bool CanGenerate(ProjectElement projectElement)
        {
            return projectElement != null && (
                    !projectElement.Class.IsProject ||
                    projectElement.Parent != null && projectElement.Parent.Class.IsProjectElement);
        }

        public static string Generate(ProjectElement projectElement)
        {
            if (projectElement == null || !CanGenerate(projectElement) || !projectElement.SystemFields.Order.HasValue)
            {
                return string.Empty;
            }

            var order = projectElement.SystemFields.Order.Value;

            // Parent number "2.3" and order 4 give "2.3.4". Without a parent, or with a parent
            // whose Number is empty, only "4" is returned.
            return projectElement.Parent != null && !projectElement.Parent.Number.IsEmpty
                       ? $"{projectElement.Parent.Number}.{order}"
                       : $"{order}";
        }

        public static bool IsValid(string number)
        {
            if (string.IsNullOrEmpty(number))
            {
                return false;
            }

            number = number.Trim();

            var parts = number.Split('.');
            // Each dot-separated part must parse as int, so "1..2" or "1.a" fail because of the
            // empty or non-numeric part.
            return !parts.Any(p => !int.TryParse(p, out _));
        }

        public static bool IsParent(string parentNumber, string childNumber)
        {
            if (!IsValid(parentNumber) || !IsValid(childNumber))
            {
                return false;
            }

            parentNumber = parentNumber.Trim();
            childNumber = childNumber.Trim();
            return childNumber.Length > parentNumber.Length && childNumber.Substring(0, parentNumber.Length) == parentNumber && childNumber[parentNumber.Length] == '.';
        }
    }
}
