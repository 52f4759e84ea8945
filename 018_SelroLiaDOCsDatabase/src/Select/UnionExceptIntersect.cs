/*
 * Internal to this assembly: three set operators for combining selects.
 */
namespace SelroLia.DOCs.Database.Select
{
	internal enum UnionExceptIntersect
	{
		Union,
		Except,
		Intersect
	}
}
