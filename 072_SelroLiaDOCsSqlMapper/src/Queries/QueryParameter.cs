/*
 * Internal keys for query parameters: a query name and row-read errors.
 */
namespace SelroLia.DOCs.SqlMapper.Queries
{
	internal enum QueryParameter
	{
		QueryName,
		ReadRowErrors
	}
}
