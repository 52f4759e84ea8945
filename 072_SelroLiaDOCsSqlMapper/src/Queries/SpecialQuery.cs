namespace SelroLia.DOCs.SqlMapper.Queries
{
	public enum SpecialQuery
	{
		/* 
		 * Включает проверку внешних ключей
		 */
		SQLitePragmaForeignKeysOn
	}
}
