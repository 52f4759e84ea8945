/*
 * A search rule that yields its value as a SearchField through GetValue.
 */
namespace SelroLia.DOCs.Data.Search.Rules
{
	public interface IBySearchFieldSearchRule
	{
		SearchField GetValue();
	}
}
