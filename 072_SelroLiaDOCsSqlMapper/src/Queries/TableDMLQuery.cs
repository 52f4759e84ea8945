using System;

using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Queries
{
	/// <summary>
	/// Запрос к таблице (выборка, изменение, удаление) с условиями WHERE: имя таблицы (уже в
	/// правилах имен базы данных) и ее псевдоним в запросе.
	/// </summary>
	public abstract class TableDMLQuery : WhereResultQuery
	{
		protected TableDMLQuery(Database database, string tableName, string alias) : base(database)
		{
			if (string.IsNullOrEmpty(tableName))
				throw new ArgumentNullException(nameof(tableName));

			TableName = tableName;
			Alias = alias;
		}

		public string TableName { get; }

		/// <summary>
		/// Псевдоним таблицы (null - без псевдонима).
		/// </summary>
		public string Alias { get; }

		/// <summary>
		/// Табличные подсказки (флаги); поставщик, который их не поддерживает, их не пишет.
		/// </summary>
		public Hints Hints { get; set; }
	}
}
