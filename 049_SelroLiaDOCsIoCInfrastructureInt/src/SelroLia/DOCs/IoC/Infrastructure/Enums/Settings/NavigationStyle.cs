/*
 * Grid navigation by row, by cell, or none; Row is the default 0.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Enums.Settings
{
	public enum NavigationStyle
	{
		Row,
		Cell,
		None
	}
}
