using System;

using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Queries
{
	/// <summary>
	/// Размер таблицы на сервере (в байтах); текст запроса пишет поставщик.
	/// </summary>
	public abstract class TableSizeQuery : ResultQuery
	{
		protected TableSizeQuery(Database database, string tableName) : base(database)
		{
			TableName = !string.IsNullOrEmpty(tableName) ? tableName : throw new ArgumentNullException(nameof(tableName));
		}

		public string TableName { get; }

		public override string Description => "TABLE SIZE " + TableName;
	}
}
