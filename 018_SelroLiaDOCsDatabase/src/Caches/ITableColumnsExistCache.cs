/*
 * Declares a lookup that tells whether a column exists in a table, by name strings or by enum
 * items, through a DatabaseGateway.
 */
namespace SelroLia.DOCs.Database.Caches
{
	public interface ITableColumnsExistCache
	{
		bool CheckColumnExists(DatabaseGateway database, string tableName, string columnName, bool cloneConnection = true);
		bool CheckColumnExists<TEnumTable, TEnumColumn>(DatabaseGateway database, TEnumTable tableNameItem, TEnumColumn columnNameItem, bool cloneConnection = true) where TEnumTable : System.Enum where TEnumColumn : System.Enum;
	}
}
