/*
 * Nine join kinds a query can use, from simple through full outer.
 */
namespace SelroLia.DOCs.SqlMapper.Queries
{
	public enum JoinType
	{
		Simple,
		Inner,
		LeftOuter,
		RightOuter,
		CrossApply,
		OuterApply,
		CrossJoin,
		NaturalJoin,
		FullOuter
	}
}
