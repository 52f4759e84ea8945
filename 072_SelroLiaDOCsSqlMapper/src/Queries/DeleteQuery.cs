using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Queries
{
	/// <summary>
	/// Удаление строк таблицы по условиям WHERE; текст пишет поставщик.
	/// </summary>
	public abstract class DeleteQuery : TableDMLQuery
	{
		protected DeleteQuery(Database database, string tableName) : base(database, tableName, null)
		{
		}

		public sealed override string Description => "DELETE " + TableName;
	}
}
