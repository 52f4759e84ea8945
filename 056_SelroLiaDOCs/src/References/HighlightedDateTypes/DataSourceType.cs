/*
 * Data source kinds: a project element, a universal path, or manual entry.
 */
using SelroLia.DOCs.Model.References.HighlightedDates;

namespace SelroLia.DOCs.References.HighlightedDateTypes
{
	public enum DataSourceType
	{
		ProjectElement = 0,
		UniversalPath = 10,
		Manual = 20
	}
}
