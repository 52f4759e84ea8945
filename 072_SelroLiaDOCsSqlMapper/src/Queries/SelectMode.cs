/*
 * Select modes with explicit values: default rows, count only, or an existence check.
 */
namespace SelroLia.DOCs.SqlMapper.Queries
{
	public enum SelectMode
	{
		Default = 0,
		CountOnly = 1,
		CheckExistence = 2
	}
}
