/*
 * Builds a search filter for a project management type whose elements link to another reference.
 * It starts from the filter saved in the link group's settings, or a new filter, and adds a
 * condition on the linked object's class.
 */
using System.Linq;

using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.ProjectManagement;

namespace SelroLia.DOCs.Model.Operations.Include
{
	public static class ProjectManagementTypeEx
	{
		public static Filter GetFilter(this ProjectManagementType taskType)
		{
			// Types not derived from a direct child get no filter, so callers must handle null.
			if (taskType == null || !taskType.IsDerivedFromDirectPeChild)
				return null;

			Filter filter = null;
			if (taskType.LinkGroup != null)
                filter = taskType.GetGroupSettings<LinkFilterSettings>(LinkFilterSettings.SettingsId, taskType.LinkGroup)?.Filter;

			if (taskType.LinkedType != null)
			{
				if (filter == null)
					filter = new Filter(taskType.LinkedReference);
				else if (filter.Terms.Count > 1)
					filter.Terms.GroupTerms(filter.Terms.ToArray());

                var classParameter = taskType.LinkedReference.Description.OneToOneParameters.Find(SystemParameterType.Class);

                // With UseInheritedTypes, subclasses of LinkedType also match; otherwise only the
                // exact class matches.
                filter.Terms.AddTerm(classParameter, 
                    taskType.UseInheritedTypes ? ComparisonOperator.IsInheritFrom : ComparisonOperator.Equal, 
                    taskType.LinkedType);
			}

			return filter;
		}
	}
}
