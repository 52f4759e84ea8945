using System;

using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Queries
{
	/// <summary>
	/// Запрос изменения структуры таблицы (создание, изменение, удаление, индексы).
	/// </summary>
	public abstract class TableDDLQuery : DDLQuery
	{
		protected TableDDLQuery(Database database, string tableName) : base(database, null)
		{
			TableName = !string.IsNullOrEmpty(tableName) ? tableName : throw new ArgumentNullException(nameof(tableName));
		}

		public string TableName { get; }
	}
}
