/*
 * Three select forms: full rows, count only, or an existence check.
 */
namespace SelroLia.DOCs.Database.Select
{
	public enum SelectMode
	{
		Select, CountOnly, CheckExistence
	}
}
