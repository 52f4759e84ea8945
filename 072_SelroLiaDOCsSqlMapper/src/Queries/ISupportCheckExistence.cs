/*
 * A data-changing query that can add a join on a field to check existence.
 */
namespace SelroLia.DOCs.SqlMapper.Queries
{
	public interface ISupportCheckExistence : IChangingDataQuery
	{		
		Join AddCheckExistenceJoin(string joinField);
	}
}
