/*
 * Token kinds, covering paths, loops, tables, sorting, filtering and the end of input.
 */
namespace SelroLia.Reporting.Odt
{
	internal enum TokenType
	{
		Path,
		BeginForeach,
		EndForeach,
		Sort,
		Where,
		TableHeader,
		TableRow,
		EndTableHeader,
		EndTableRow,
		EOF,
		Paragraph,
		Table,
		Merge,
		Hide
	}
}
