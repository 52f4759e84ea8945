/*
 * Adds the PostgreSQL server type to the shared system variables.
 */
namespace SelroLia.DOCs.Database
{
	public sealed class PostgreSqlSystemVariables : SystemVariables
	{
		public PostgreServerType PostgreServerType { get; set; }
	}
}
