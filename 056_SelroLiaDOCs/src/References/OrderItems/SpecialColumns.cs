/*
 * Special columns: icon, class and object, numbered from zero in order.
 */
namespace SelroLia.DOCs.References.OrderItems
{
	public enum SpecialColumns
	{
		Icon,
		Class,
		Object
	}
}
