/*
 * What a data-changing query exposes: its database, its table name and optional aliases.
 */
namespace SelroLia.DOCs.SqlMapper.Queries
{
	public interface IChangingDataQuery
	{
		Databases.Database Database { get; }
		string TableName { get; }
		string? Alias { get; }
		string? DataAlias { get; }
	}
}
