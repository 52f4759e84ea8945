using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Text;

using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Queries
{
	/// <summary>
	/// Запрос над набором строк значений (поля со значениями по строкам): многострочная вставка,
	/// изменение, выборка констант. Строки делятся на пакеты не длиннее
	/// <see cref="DatabaseDetails.MaxRowsPerChanging"/>; поставщик может переопределить текст пакета
	/// (<see cref="BuildBlock"/>).
	/// </summary>
	public abstract class MultiValueFieldsDMLQuery : TableDMLQuery
	{
		protected readonly List<MultiValueField> _fields = new List<MultiValueField>(8);

		protected MultiValueFieldsDMLQuery(Database database, string tableName, string alias) : base(database, tableName, alias)
		{
		}

		public ReadOnlyCollection<MultiValueField> Fields => _fields.AsReadOnly();

		/// <summary>
		/// Число строк значений (одинаковое у всех полей).
		/// </summary>
		public int RowCount
		{
			get
			{
				if (_fields.Count == 0)
					return 0;

				int rowCount = _fields[0].RowCount;
				for (int i = 1; i < _fields.Count; i++)
				{
					if (_fields[i].RowCount != rowCount)
						throw new InvalidOperationException($"Field '{_fields[i].Name}' has {_fields[i].RowCount} rows, expected {rowCount}");
				}
				return rowCount;
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal void AddFieldCore(MultiValueField field) => _fields.Add(field ?? throw new ArgumentNullException(nameof(field)));

		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			if (_fields.Count == 0)
				throw new InvalidOperationException("Empty fields");

			int rowCount = RowCount;
			if (rowCount == 0)
			{
				OnEmptyRows();
				return;
			}

			int packetSize = Database.Details.MaxRowsPerChanging;
			if (packetSize <= 0 || packetSize > rowCount)
				packetSize = rowCount;

			// число полных пакетов перед последним (последний пакет может быть неполным)
			int packetCount = (rowCount - 1) / packetSize;
			BuildPackets(builder, context, packetSize, packetCount, rowCount);
		}

		/// <summary>
		/// Нет строк значений: текст не пишется.
		/// </summary>
		protected virtual void OnEmptyRows()
		{
		}

		/// <summary>
		/// Имя набора значений в тексте запроса.
		/// </summary>
		protected virtual string GetPacketTableName() => TableName;

		protected virtual void BuildPackets(StringBuilder builder, SqlContext context, int packetSize, int packetCount, int rowCount)
		{
			BuildPacketBlock(builder, context, packetSize, packetCount, rowCount, GetPacketTableName());
		}

		/// <summary>
		/// Пакеты подряд, соединенные UNION ALL.
		/// </summary>
		protected virtual void BuildPacketBlock(StringBuilder builder, SqlContext context, int packetSize, int packetCount, int rowCount, string tableName)
		{
			int startIndex = 0;
			for (int i = 0; i < packetCount; i++)
			{
				BuildBlock(builder, context, startIndex, packetSize, tableName);
				builder.Append("\r\nUNION ALL\r\n");
				startIndex += packetSize;
			}

			BuildBlock(builder, context, startIndex, rowCount - startIndex, tableName);
		}

		/// <summary>
		/// Текст одного пакета строк [startIndex, startIndex + packetSize): по умолчанию набор
		/// значений как таблица - SELECT * FROM (VALUES ...) AS имя (поля).
		/// </summary>
		protected virtual void BuildBlock(StringBuilder builder, SqlContext context, int startIndex, int packetSize, string tableName)
		{
			builder.Append("SELECT * FROM (\r\n");
			QueryParts.BuildValues(builder, Database, _fields, startIndex, packetSize);
			builder.Append("\r\n) AS ").Append(tableName).Append(" (");
			QueryConstructor.BuildFields(builder, _fields, field => field.Name);
			builder.Append(')');
		}
	}

	/// <summary>
	/// Части текста запросов над строками значений.
	/// </summary>
	internal static class QueryParts
	{
		/// <summary>
		/// VALUES (r1f1, r1f2), (r2f1, r2f2) ... - литералы значений.
		/// </summary>
		public static void BuildValues(StringBuilder builder, Database database, List<MultiValueField> fields, int startIndex, int count)
		{
			BuildValues(builder, fields, startIndex, count, (f, i) => f.GetEscapedString(database, i));
		}

		/// <summary>
		/// То же, с указанием типа значения (для серверов, которые не выводят тип набора VALUES).
		/// </summary>
		public static void BuildValuesWithType(StringBuilder builder, Database database, List<MultiValueField> fields, int startIndex, int count)
		{
			BuildValues(builder, fields, startIndex, count, (f, i) => f.GetEscapedStringWithType(database, i));
		}

		private static void BuildValues(StringBuilder builder, List<MultiValueField> fields, int startIndex, int count, Func<MultiValueField, int, string> getValue)
		{
			if (fields.Count == 0)
				throw new ArgumentException("Empty fields");
			if (count <= 0)
				throw new ArgumentOutOfRangeException(nameof(count));

			builder.Append("VALUES ");
			for (int row = startIndex; row < startIndex + count; row++)
			{
				if (row > startIndex)
					builder.Append(",\r\n    ");

				builder.Append('(');
				for (int f = 0; f < fields.Count; f++)
				{
					if (f > 0)
						builder.Append(", ");
					builder.Append(getValue(fields[f], row));
				}
				builder.Append(')');
			}
		}
	}
}
