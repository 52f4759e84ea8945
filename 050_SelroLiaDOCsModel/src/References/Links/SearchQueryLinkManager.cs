/*
 * Creates one SearchQueryLink per search-query link group defined for the owner object's
 * reference.
 */
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Links
{
	public sealed class SearchQueryLinkManager : RelationManager<SearchQueryLink>
	{
		public SearchQueryLinkManager(DesktopObject owner)
			: base(owner)
		{
		}

		public override ParameterGroupCollection LinkGroups => this.OwnerDesktopObject.Reference.ParameterGroup.Links.GetSearchQueryLinks(this.OwnerDesktopObject);

		protected override SearchQueryLink CreateLinkInstance(ParameterGroup linkGroup, RelationManager<SearchQueryLink> relationManager)
		{
			return new SearchQueryLink(linkGroup, this.OwnerDesktopObject);
		}
	}
}
