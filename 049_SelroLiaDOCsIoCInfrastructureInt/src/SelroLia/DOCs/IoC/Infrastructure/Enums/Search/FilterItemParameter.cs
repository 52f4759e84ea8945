/*
 * Eight filter-item parts, numbered from Parameter (0) to CaseInsensitive (7).
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Enums.Search
{
	public enum FilterItemParameter
	{
		Parameter,
		Operator,
		Value,
		Variable,
		ValueType,
		AllQuantifier,
		Not,
		CaseInsensitive
	}
}
