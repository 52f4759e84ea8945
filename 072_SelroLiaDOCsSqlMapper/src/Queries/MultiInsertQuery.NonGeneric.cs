using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Queries
{
	/// <summary>
	/// Вставка многих строк: INSERT INTO таблица (поля) VALUES (...), (...). Если заданы условия
	/// WHERE, строки вставляются выборкой из набора значений с псевдонимом <see cref="DataAlias"/>,
	/// отфильтрованной этими условиями.
	/// </summary>
	public abstract class MultiInsertQuery : MultiValueFieldsDMLQuery
	{
		protected readonly List<string> _returningFields = new List<string>();

		protected MultiInsertQuery(Database database, string tableName) : base(database, tableName, null)
		{
			DataAlias = Database.Naming.GetName("d");
		}

		/// <summary>
		/// Псевдоним набора вставляемых значений в условиях WHERE.
		/// </summary>
		public string DataAlias { get; }

		/// <summary>
		/// Таблица, в которую поставщик выводит вставленные строки (OUTPUT ... INTO); null - без вывода.
		/// </summary>
		public string OutputTableName { get; set; }

		public override string Description => "INSERT " + TableName;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal void AddReturningFieldCore(string name) => _returningFields.Add(name);

		/// <summary>
		/// INSERT INTO таблица (поля)
		/// </summary>
		protected void BuildSqlBegin(StringBuilder builder)
		{
			AppendQueryName(builder);

			builder.Append("INSERT INTO ").Append(TableName).Append(" (");
			QueryConstructor.BuildFields(builder, _fields, f => f.Name);
			builder.Append(")\r\n");
		}

		/// <summary>
		/// VALUES (...), (...) для строк [startIndex, startIndex + count); при условиях WHERE -
		/// SELECT из этих значений с условиями.
		/// </summary>
		protected void BuildSqlEnd(StringBuilder builder, SqlContext context, int startIndex, int count)
		{
			if (!ExistTermsInWhereBlock)
			{
				BuildValues(builder, context, startIndex, count);
				return;
			}

			builder.Append("SELECT ");
			QueryConstructor.BuildFields(builder, _fields, f => DataAlias + "." + f.Name);
			builder.Append("\r\n  FROM (");
			BuildValues(builder, context, startIndex, count);
			builder.Append(") AS ").Append(DataAlias).Append(" (");
			QueryConstructor.BuildFields(builder, _fields, f => f.Name);
			builder.Append(')');
			BuildWhereBlock(builder, context);
		}

		private void BuildValues(StringBuilder builder, SqlContext context, int startIndex, int count)
		{
			builder.Append("VALUES ");
			for (int row = startIndex; row < startIndex + count; row++)
			{
				if (row > startIndex)
					builder.Append(",\r\n    ");

				builder.Append('(');
				for (int f = 0; f < _fields.Count; f++)
				{
					if (f > 0)
						builder.Append(", ");
					builder.Append(_fields[f].GetEscapedString(Database, context, row));
				}
				builder.Append(')');
			}
		}

		/// <summary>
		/// RETURNING поля (PostgreSQL, SQLite).
		/// </summary>
		protected void BuildSqlReturning(StringBuilder builder)
		{
			if (_returningFields.Count == 0)
				return;

			builder.Append("\r\nRETURNING ");
			QueryConstructor.BuildFields(builder, _returningFields);
		}

		/// <summary>
		/// OUTPUT INSERTED.поля [INTO таблица] (SQL Server).
		/// </summary>
		protected void BuildSqlOutput(StringBuilder builder)
		{
			if (_returningFields.Count == 0)
				return;

			builder.Append("OUTPUT ");
			QueryConstructor.BuildFields(builder, _returningFields, f => "INSERTED." + f);
			if (OutputTableName != null)
				builder.Append(" INTO ").Append(OutputTableName);
			builder.Append("\r\n");
		}
	}
}
