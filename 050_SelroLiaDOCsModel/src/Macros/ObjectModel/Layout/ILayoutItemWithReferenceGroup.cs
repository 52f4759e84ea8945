/*
 * Layout element that also returns a ParameterGroup through GetReferenceGroup.
 */
using SelroLia.DOCs.Model.References.Search;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Macros.ObjectModel.Layout
{
	public interface ILayoutItemWithReferenceGroup : ILayoutItem
	{
		ParameterGroup GetReferenceGroup();
	}
}
