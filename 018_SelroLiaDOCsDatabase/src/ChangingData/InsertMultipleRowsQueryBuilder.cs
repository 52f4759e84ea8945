/*
 * Builds a multi-row INSERT for one table in the Oracle, PostgreSQL and SQL Server dialects.
 * Columns are registered first, then rows of values in that column order, and the per-dialect text
 * methods render the stored rows. The SQL text is split into several INSERT statements, limited by
 * the gateway's per-statement row maximum. Oracle uses INSERT ... SELECT ... FROM dual joined by
 * UNION ALL instead of VALUES.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Database.ChangingData
{
	public class InsertMultipleRowsQueryBuilder : ChangingDataQueryBuilder
	{
		#region Overrides

		public override string ShortDescription { get { return "INSERT INTO " + TableName + " MULTIPLE VALUES"; } }

		protected override bool SupportsWhereBlock { get { return false; } }

		#endregion

		#region Static

		/// <summary>
		/// Defaults are only initial capacities of the field and row lists, not limits.
		/// </summary>
		private const int _defaultFieldsCount = 9;
		private const int _defaultValuesCapacity = 4;

		#endregion

		#region Fields

		private List<string> _fields;
		private List<object[]> _rows;
		/// <summary>
		/// Set only by the string-name constructor; it selects the temp-table row limit in
		/// GetSqlText.
		/// </summary>
		private readonly bool _isTemporary;

		#endregion

		#region Ctors

		public InsertMultipleRowsQueryBuilder(string tableName, DatabaseGateway database, int fieldsCount = _defaultFieldsCount, int valuesCapacity = _defaultValuesCapacity, bool isTemporary = false)
			: base(database.Naming.GetTableName(tableName, isTemporary), database)
		{
			_isTemporary = isTemporary;
			CreateInternalCollections(fieldsCount, valuesCapacity);
		}

		public InsertMultipleRowsQueryBuilder(Enum tableName, DatabaseGateway database, int fieldsCount = _defaultFieldsCount, int valuesCapacity = _defaultValuesCapacity)
			: base(database.Naming.GetTableName(tableName), database)
		{
			CreateInternalCollections(fieldsCount, valuesCapacity);
		}

		#endregion

		#region Methods

		// Добавляет поле на основе значения перечисления. Имя таблицы задаётся в конструкторе
		public void AddField<TEnum>(TEnum fieldName) where TEnum : Enum
		{
			AddField(this.Field(fieldName));
		}

		public void AddField(string fieldName)
		{
			// нельзя изменять набор полей, если хоть одно значение уже было добавлено: значения всегда упорядочены в соответствии с полями в которые их надо вставлять
			if (_rows.Count > 0)
			{
				throw new InvalidOperationException();
			}

			_fields.Add(fieldName);
		}

		/// <summary>
		/// Each value becomes a one-element row, so exactly one column must be registered.
		/// </summary>
		public void AddValues(IEnumerable<object> singleColumnValues)
		{
			if (_fields.Count != 1)
			{
				throw new InvalidOperationException("Fields.Count != 1");
			}

			foreach (object singleColumnValue in singleColumnValues)
			{
				_rows.Add(new[] { singleColumnValue });
			}
		}

		/// <summary>
		/// The params array is stored by reference, and GetOracleText may rewrite its elements in
		/// place.
		/// </summary>
		public void AddRow(params object[] values)
		{
			if (values.Length != _fields.Count)
			{
				throw new ArgumentException(nameof(values));
			}

			_rows.Add(values);
		}

		public override void GetOracleText(StringBuilder builder)
		{
			AppendOracleCheckNotExistsSelect(builder);

			builder.Append("INSERT INTO ");
			builder.Append(TableName);
			builder.Append(" (");
			builder.Append(_fields.Join(", "));
			builder.AppendLine(")");
			// Only the first SELECT aliases each value with its column name; later UNION ALL
			// branches take column names from it.
			for (int i = 0; i < _rows.Count; i++)
			{
				int rowLength = _rows[i].Length;
				builder.Append(i > 0 ? "union all " : "");
				builder.Append("select ");

				for (int j = 0; j < rowLength; j++)
				{
					// Aligns column j across all rows so UNION ALL branches agree on type. If row
					// i's value starts with "to_nclob(" and row k's doesn't, row k's stored value
					// is wrapped, and the reverse wraps row i. For example, with column values 'a'
					// and to_nclob('b'), the pass i=0, k=1 rewrites row 0 to to_nclob('a').
					for (int k = 0; k < _rows.Count; k++)
					{
						bool rowsJStartsWithToNClob = _rows[i][j].ToString().StartsWith("to_nclob(");
						bool rowsKStartsWithToNClob = _rows[k][j].ToString().StartsWith("to_nclob(");
						if (rowsJStartsWithToNClob && !rowsKStartsWithToNClob)
						{
							_rows[k][j] = "to_nclob(" + _rows[k][j] + ")";
							continue;
						}
						if (!rowsJStartsWithToNClob && rowsKStartsWithToNClob)
						{
							_rows[i][j] = "to_nclob(" + _rows[i][j] + ")";
							continue;
						}
					}
					if (i == 0)
					{
						builder.Append($"{_rows[i][j]} AS {_fields[j]}");
					}
					else
					{
						builder.Append($"{_rows[i][j]}");
					}
					if (j < rowLength - 1)
					{
						builder.Append(", ");
					}
				}
				builder.Append(" from dual \r\n");
			}
		}

		public override void GetPostgreSqlText(StringBuilder builder)
		{
			// With no rows nothing is emitted, so no INSERT without VALUES is produced.
			if (_rows.Count == 0)
			{
				return;
			}

			InsertRowsPart(builder, _rows);

			// The not-exists guard is appended only when the server type is PostgreSql.
			if (DatabaseServer == DatabaseServerType.PostgreSql)
			{
				AppendPostgreSqlCheckNotExistsSelect(builder, "WHERE");
			}
		}

		// Этот метод предполагает, что все параметры заполнены
		public override void GetSqlText(StringBuilder builder)
		{
			Context = Context ?? new QueryContext(this);
			BuildInitializeText(Database, Context);

			AppendSqlCheckNotExistsSelect(builder);

			// строим запросы с несколькими значениями в константах и подставляем их в накопитель, разделяя регулярными объявлениями значений (возврат каретки строки)
			int insertsInBuffer = (int)Math.Floor(_rows.Count / (double)(_isTemporary ? Database.Features.MaxRowsPerInsertIntoTempTables : Database.Features.MaxRowsPerInsert));
			int i = 0;
			foreach (IReadOnlyList<object[]> rowsPart in _rows.SplitBySegments(_isTemporary ? Database.Features.MaxRowsPerInsertIntoTempTables : Database.Features.MaxRowsPerInsert))
			{
				InsertRowsPart(builder, rowsPart);
				if (i < insertsInBuffer)
				{
					builder.AppendLine().AppendLine();
				}
				i++;
			}
		}

		/// <summary>
		/// Rejects non-positive sizes and creates each list only if it is still null.
		/// </summary>
		private void CreateInternalCollections(int fieldsCount, int valuesCapacity)
		{
			if (fieldsCount <= 0)
			{
				throw new ArgumentOutOfRangeException($"{nameof(fieldsCount)} = {fieldsCount} <= 0");
			}

			if (valuesCapacity <= 0)
			{
				throw new ArgumentOutOfRangeException($"{nameof(valuesCapacity)} = {valuesCapacity} <= 0");
			}

			if (_fields == null)
			{
				_fields = new List<string>(fieldsCount);
			}

			if (_rows == null)
			{
				_rows = new List<object[]>(valuesCapacity);
			}
		}

		private void InsertRowsPart(StringBuilder builder, IReadOnlyCollection<object[]> rowsPart)
		{
			builder.Append("INSERT INTO ");

			string tableName = TableName;
			// кейс с темповой постгресовой таблицей
			if (Database.DatabaseServer == DatabaseServerType.PostgreSql && tableName.Contains("#"))
			{
				// A PostgreSQL temp name containing '#' is replaced by the quoted bare table name
				// from the schema.
				tableName = '"' + Database.Schema.GetTableNameOnly(Database.DatabaseServer, tableName) + '"';
			}

			builder.Append(tableName);

			// Assumes at least one field; _fields[0] is read unconditionally.
			builder.Append(" (").Append(_fields[0]);
			for (int i = 1; i < _fields.Count; i++)
			{
				builder.Append(", ").Append(_fields[i]);
			}
			builder.AppendLine(")");

			builder.Append("VALUES ");
			// lenghtCounter starts at 7, the length of "VALUES ", and tracks the characters on the
			// current output line.
			int j = 0, maxJ = rowsPart.Count - 1, lenghtCounter = 7;
			foreach (object[] fieldsValues in rowsPart)
			{
				var len = builder.Length;
				builder.Append("( ");
				builder.Append(fieldsValues[0]);
				for (int k = 1; k < fieldsValues.Length; k++)
				{
					builder.Append(", ").Append(fieldsValues[k]);
				}
				builder.Append(')');

				if (j < maxJ)
				{
					builder.Append(',');
				}

				// Adds this tuple's length, including its trailing comma. For example, tuples of
				// 50 characters give 57, 107, 157, 207, 257, so the first line break comes after
				// the fifth tuple.
				lenghtCounter += builder.Length - len;

				// (!) > другие структуры лимитированы в 210 <
				if (lenghtCounter >= 210)
				{
					builder.AppendLine();
					lenghtCounter = 0;
				}

				j++;
			}
		}
		#endregion
	}
}
