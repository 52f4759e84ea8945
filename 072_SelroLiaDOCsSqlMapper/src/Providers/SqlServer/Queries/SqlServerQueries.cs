using System.Text;

using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SqlServer.Queries
{
	/// <summary>
	/// Выборка SQL Server: TOP n без пропуска строк; с пропуском - ORDER BY ... OFFSET n ROWS FETCH
	/// NEXT m ROWS ONLY (без сортировки - ORDER BY (SELECT NULL)). Количество строк при постраничной
	/// выборке считается по вложенной выборке.
	/// </summary>
	internal sealed class SqlServerSelectQuery<TResult> : SelectQuery<TResult>
	{
		public SqlServerSelectQuery(Database database, string tableName, string alias) : base(database, tableName, alias)
		{
		}

		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			bool offset = Offset > 0;
			bool subSelect = Mode == SelectMode.CountOnly && (offset || Top > 0);
			var mode = subSelect ? SelectMode.Default : Mode;

			if (subSelect)
				builder.Append("SELECT COUNT(*) AS ").Append(Database.Naming.GetName("COUNT")).Append(" FROM (\r\n");

			string top = null;
			if (!offset)
			{
				if (Mode == SelectMode.CheckExistence)
					top = "TOP 1";
				else if (Top > 0)
					top = "TOP " + Top;
			}

			BuildFromBlock(builder, context, mode, false, "(", ") ", top, null);
			BuildJoinsBlock(builder, context);
			BuildWhereBlock(builder, context);
			BuildGroupByBlock(builder);

			if (offset)
			{
				if (_orderFields.Count > 0)
					BuildOrderByBlock(builder);
				else
					builder.Append("\r\n  ORDER BY (SELECT NULL)");

				builder.Append("\r\n  OFFSET ").Append(Offset).Append(" ROWS");
				if (Top > 0)
					builder.Append(" FETCH NEXT ").Append(Top).Append(" ROWS ONLY");
			}
			else if (_orderFields.Count > 0 && Mode == SelectMode.Default)
			{
				BuildOrderByBlock(builder);
			}

			if (subSelect)
				builder.Append("\r\n) AS r");
		}
	}

	/// <summary>
	/// Вставка строки; возвращаемые поля - OUTPUT INSERTED.поле [INTO таблица].
	/// </summary>
	internal sealed class SqlServerInsertQuery<TResult> : InsertQuery<TResult>
	{
		public SqlServerInsertQuery(Database database, string tableName) : base(database, tableName)
		{
		}

		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			BuildSqlBegin(builder);

			if (_returningFields.Count > 0)
			{
				builder.Append("OUTPUT ");
				QueryConstructor.BuildFields(builder, _returningFields, f => "INSERTED." + f);
				if (OutputTableName != null)
					builder.Append(" INTO ").Append(OutputTableName);
				builder.Append("\r\n");
			}

			BuildSqlEnd(builder, context);
		}
	}

	/// <summary>
	/// План выполнения SQL Server: SET STATISTICS XML выполняет запрос и возвращает фактический план
	/// отдельным набором результата.
	/// </summary>
	internal sealed class SqlServerExplainQuery : ExplainQuery
	{
		public SqlServerExplainQuery(Database database, Query owner) : base(database, owner)
		{
		}

		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			builder.Append("SET STATISTICS XML ON;\r\n");
			Owner.BuildSql(builder, context);
			builder.Append(";\r\nSET STATISTICS XML OFF;");
		}
	}

	/// <summary>
	/// Изменение строк по набору значений: UPDATE t SET поле = d.поле FROM таблица AS t,
	/// (наборы значений) AS d WHERE t.ключ = d.ключ.
	/// </summary>
	internal sealed class SqlServerMultiUpdateQuery : MultiUpdateQuery
	{
		public SqlServerMultiUpdateQuery(Database database, string tableName) : base(database, tableName)
		{
		}

		protected override string GetPacketTableName() => Database.Naming.GetName("v");

		protected override void BuildPackets(StringBuilder builder, SqlContext context, int packetSize, int packetCount, int rowCount)
		{
			var (updateFields, where) = PrepareFields(Alias);

			AppendQueryName(builder);
			builder.Append("UPDATE ").Append(Alias).Append("\r\n    SET ");

			bool first = true;
			foreach (var pair in updateFields)
			{
				if (!first)
					builder.Append(", ");
				first = false;
				builder.Append(pair.Value).Append(" = ").Append(DataAlias).Append('.').Append(pair.Key);
			}

			builder.Append("\r\nFROM ").Append(TableName).Append(" AS ").Append(Alias).Append(", (\r\n    ");
			base.BuildPackets(builder, context, packetSize, packetCount, rowCount);
			builder.Append("\r\n) AS ").Append(DataAlias);

			BuildWhereBlock(builder, context, where);
		}
	}

	/// <summary>
	/// Удаление строк, совпадающих по всем полям с одной из строк набора:
	/// DELETE t FROM таблица AS t INNER JOIN (VALUES ...) AS d (поля) ON t.поле = d.поле ...
	/// </summary>
	internal sealed class SqlServerMultiDeleteQuery : MultiDeleteQuery
	{
		public SqlServerMultiDeleteQuery(Database database, string tableName) : base(database, tableName)
		{
		}

		protected override void BuildPacketBlock(StringBuilder builder, SqlContext context, int packetSize, int packetCount, int rowCount, string tableName)
		{
			int startIndex = 0;
			for (int i = 0; i < packetCount; i++)
			{
				BuildBlock(builder, context, startIndex, packetSize, tableName);
				builder.Append(";\r\n\r\n");
				startIndex += packetSize;
			}

			BuildBlock(builder, context, startIndex, rowCount - startIndex, tableName);
		}

		protected override void BuildBlock(StringBuilder builder, SqlContext context, int startIndex, int packetSize, string tableName)
		{
			string alias = Database.Naming.GetName("t");
			string dataAlias = Database.Naming.GetName("d");

			AppendQueryName(builder);
			builder.Append("DELETE ").Append(alias).Append(" FROM ").Append(TableName).Append(" AS ").Append(alias)
				.Append("\r\nINNER JOIN (\r\n");
			QueryParts.BuildValues(builder, Database, _fields, startIndex, packetSize);
			builder.Append("\r\n) AS ").Append(dataAlias).Append(" (");
			QueryConstructor.BuildFields(builder, _fields, field => field.Name);
			builder.Append(")\r\n  ON ");
			for (int i = 0; i < _fields.Count; i++)
			{
				if (i > 0)
					builder.Append(" AND ");
				builder.Append(alias).Append('.').Append(_fields[i].Name).Append(" = ").Append(dataAlias).Append('.').Append(_fields[i].Name);
			}
		}
	}
}
