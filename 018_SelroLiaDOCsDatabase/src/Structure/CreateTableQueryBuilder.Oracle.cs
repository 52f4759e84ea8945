using System;
using System.Text;

namespace SelroLia.DOCs.Database.Structure
{
	public partial class CreateTableQueryBuilder
	{
		/// <summary>
		/// Имя последовательности столбца-идентификатора таблицы Oracle (префикс SQ_), то же, что
		/// получает триггер идентификатора (<see cref="OracleIdentityTriggerQueryBuilder"/>).
		/// </summary>
		public static string OraGenerateSequenceName(DatabaseGateway database, string tableName)
		{
			if (database == null)
				throw new ArgumentNullException(nameof(database));
			if (string.IsNullOrEmpty(tableName))
				throw new ArgumentNullException(nameof(tableName));

			return database.Naming.GetTableName(database.Naming.GetSequenceName(tableName, null, "SQ_"));
		}

		/// <summary>
		/// Добавляет текст триггера BEFORE INSERT, который заполняет столбец-идентификатор
		/// <paramref name="identityFieldName"/> таблицы Oracle из ее последовательности.
		/// </summary>
		public static void BuildIdentityTrigger(DatabaseGateway database, StringBuilder builder, string tableName, string identityFieldName)
		{
			if (builder == null)
				throw new ArgumentNullException(nameof(builder));

			builder.Append(OracleIdentityTriggerQueryBuilder.Build(database, tableName, identityFieldName, null));
		}
	}
}
