using System;

namespace SelroLia.DOCs.Database.Structure.TableModel
{
	public partial class TableInfo
	{
		/// <summary>
		/// Проверяет, что по описанию таблицы можно строить запросы: описание задано, у таблицы есть
		/// имя и хотя бы одно поле, у каждого поля есть имя.
		/// </summary>
		public static void Check(TableInfo table)
		{
			if (table == null)
				throw new ArgumentNullException(nameof(table));

			if (string.IsNullOrWhiteSpace(table.Name))
				throw new ArgumentException("Table name is empty", nameof(table));

			if (table.Fields == null || table.Fields.Count == 0)
				throw new ArgumentException($"Table '{table.Name}' has no fields", nameof(table));

			foreach (var field in table.Fields)
			{
				if (field == null || string.IsNullOrWhiteSpace(field.Name))
					throw new ArgumentException($"Table '{table.Name}' has a field without name", nameof(table));
			}
		}
	}
}
