/*
 * Holds the Oracle pieces of the mapper. An executor opens OracleConnection objects and turns
 * mapper parameters into OracleParameter values. A shared type converter maps DataTypes to
 * OracleDbType, back again, and to DDL names. A literal converter writes values into SQL text, and
 * three builders produce CREATE INDEX, existence checks on the USER_ dictionary views and
 * multi-row deletes. CreateParameter depends on the converter mapping Bool to Int16 and Guid to
 * Varchar2. The literal converter writes the same 1/0 and string forms, so parameters and literals
 * agree.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Text;

using Oracle.ManagedDataAccess.Client;

using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Internal;
using SelroLia.DOCs.SqlMapper.Parameters;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.Oracle
{
	internal sealed class OracleQueryExecutor : QueryExecutor
	{
		public OracleQueryExecutor(ConnectionParameters parameters) : base(parameters)
		{
		}

		protected override string BuildConnectionString() => OracleConnectionString.Build(Parameters);

		protected override DbConnection CreateConnection() => new OracleConnection(ConnectionString);

		protected override DbParameter CreateParameter(SqlParameter parameter)
		{
			// The converted value matches the Int16 and Varchar2 types the converter assigns to
			// DataTypes.Bool and DataTypes.Guid.
			var value = parameter.Value;
			// Oracle хранит логические значения и GUID как числа и строки
			if (value is bool b)
				value = b ? 1 : 0;
			else if (value is Guid g)
				value = g.ToString();

			// A null value is sent as DBNull.Value. The Oracle type is taken from parameter.Type,
			// not inferred from the value.
			var param = new OracleParameter(parameter.Name, value ?? DBNull.Value)
			{
				OracleDbType = OracleDataTypesConverter.Instance.GetDbType(parameter.Type),
				IsNullable = parameter.Nullable
			};

			// A MaxSize of zero or less leaves Size unset.
			if (parameter.MaxSize > 0)
				param.Size = parameter.MaxSize;

			return param;
		}

		protected override DbCommand CreateCommandCore()
		{
			var command = (OracleCommand)base.CreateCommandCore();
			// параметры связываются по имени, а не по порядку
			command.BindByName = true;
			return command;
		}

		public override DatabaseDetails GetDetails() => OracleDatabaseDetailsBuilder.Create(Parameters, this);
	}

	/// <summary>
	/// Six lookup tables fill the base converter: Oracle type to DDL name, name to Oracle type,
	/// mapper type to Oracle type, Oracle type back to mapper type, length caps, and DDL suffix
	/// writers. Round trips are not exact. Bool is written as Int16 but Int16 reads back as Short,
	/// and Time is written as TimeStamp, which reads back as DateTime.
	/// </summary>
	internal sealed class OracleDataTypesConverter : DataTypesConverter<OracleDbType>
	{
		private OracleDataTypesConverter()
		{
			_typeNames = new Dictionary<OracleDbType, string>
			{
				{ OracleDbType.Int16, "NUMBER" },
				{ OracleDbType.Int32, "NUMBER" },
				{ OracleDbType.Int64, "NUMBER" },
				{ OracleDbType.Byte, "NUMBER" },
				{ OracleDbType.Single, "BINARY_FLOAT" },
				{ OracleDbType.Double, "BINARY_DOUBLE" },
				{ OracleDbType.Decimal, "NUMBER" },
				{ OracleDbType.NVarchar2, "NVARCHAR2" },
				{ OracleDbType.Varchar2, "VARCHAR2" },
				{ OracleDbType.NClob, "NCLOB" },
				{ OracleDbType.Date, "DATE" },
				{ OracleDbType.TimeStamp, "TIMESTAMP" },
				{ OracleDbType.IntervalDS, "INTERVAL DAY TO SECOND" },
				{ OracleDbType.Raw, "RAW" },
				{ OracleDbType.Blob, "BLOB" }
			};

			// Names are matched case-insensitively. NUMBER resolves to Decimal whatever its
			// precision, and FLOAT resolves to Double. NCHAR, CHAR and CLOB are read here but have
			// no entry in _typeNames.
			_nameTypes = new Dictionary<string, OracleDbType>(StringComparer.InvariantCultureIgnoreCase)
			{
				{ "NUMBER", OracleDbType.Decimal },
				{ "BINARY_FLOAT", OracleDbType.Single },
				{ "BINARY_DOUBLE", OracleDbType.Double },
				{ "FLOAT", OracleDbType.Double },
				{ "NVARCHAR2", OracleDbType.NVarchar2 },
				{ "VARCHAR2", OracleDbType.Varchar2 },
				{ "NCHAR", OracleDbType.NChar },
				{ "CHAR", OracleDbType.Char },
				{ "NCLOB", OracleDbType.NClob },
				{ "CLOB", OracleDbType.Clob },
				{ "DATE", OracleDbType.Date },
				{ "TIMESTAMP", OracleDbType.TimeStamp },
				{ "RAW", OracleDbType.Raw },
				{ "BLOB", OracleDbType.Blob }
			};

			_types = new Dictionary<DataTypes, OracleDbType>
			{
				{ DataTypes.Bool, OracleDbType.Int16 },
				{ DataTypes.Byte, OracleDbType.Int16 },
				{ DataTypes.Short, OracleDbType.Int16 },
				{ DataTypes.Int, OracleDbType.Int32 },
				{ DataTypes.Long, OracleDbType.Int64 },
				{ DataTypes.Float, OracleDbType.Single },
				{ DataTypes.Double, OracleDbType.Double },
				{ DataTypes.Decimal, OracleDbType.Decimal },
				{ DataTypes.String, OracleDbType.NVarchar2 },
				{ DataTypes.Guid, OracleDbType.Varchar2 },
				{ DataTypes.DateTime, OracleDbType.TimeStamp },
				{ DataTypes.Date, OracleDbType.Date },
				{ DataTypes.Time, OracleDbType.TimeStamp },
				{ DataTypes.TimeSpan, OracleDbType.IntervalDS },
				{ DataTypes.ByteArray, OracleDbType.Blob }
			};

			_dbTypes = new Dictionary<OracleDbType, DataTypes>
			{
				{ OracleDbType.Int16, DataTypes.Short },
				{ OracleDbType.Int32, DataTypes.Int },
				{ OracleDbType.Int64, DataTypes.Long },
				{ OracleDbType.Byte, DataTypes.Byte },
				{ OracleDbType.Single, DataTypes.Float },
				{ OracleDbType.Double, DataTypes.Double },
				{ OracleDbType.Decimal, DataTypes.Decimal },
				{ OracleDbType.NVarchar2, DataTypes.String },
				{ OracleDbType.Varchar2, DataTypes.String },
				{ OracleDbType.NChar, DataTypes.String },
				{ OracleDbType.Char, DataTypes.String },
				{ OracleDbType.NClob, DataTypes.String },
				{ OracleDbType.Clob, DataTypes.String },
				{ OracleDbType.Date, DataTypes.Date },
				{ OracleDbType.TimeStamp, DataTypes.DateTime },
				{ OracleDbType.IntervalDS, DataTypes.TimeSpan },
				{ OracleDbType.Raw, DataTypes.ByteArray },
				{ OracleDbType.Blob, DataTypes.ByteArray }
			};

			// The same 2000 and 4000 limits are repeated in the suffix writers below, so a change
			// to one must be made in both.
			_maxSizes = new Dictionary<OracleDbType, int>
			{
				{ OracleDbType.NVarchar2, 2000 },
				{ OracleDbType.Varchar2, 4000 },
				{ OracleDbType.Raw, 2000 }
			};

			// Integer types get fixed widths; Int32 appends (10). Decimal with size 10 and
			// precision 2 gives (10, 2), and with size 0 gives nothing. NVarchar2 with size 0 or
			// 3000 falls back to (2000), and with size 50 gives (50).
			_appendTypeOptions = new Dictionary<OracleDbType, Action<StringBuilder, OracleDbType, int, int>>
			{
				{ OracleDbType.Int16, (builder, type, size, precision) => builder.Append("(5)") },
				{ OracleDbType.Int32, (builder, type, size, precision) => builder.Append("(10)") },
				{ OracleDbType.Int64, (builder, type, size, precision) => builder.Append("(19)") },
				{ OracleDbType.Decimal, (builder, type, size, precision) => { if (size > 0) builder.Append('(').Append(size).Append(", ").Append(precision > 0 ? precision : 0).Append(')'); } },
				{ OracleDbType.NVarchar2, (builder, type, size, precision) => builder.Append('(').Append(size > 0 && size <= 2000 ? size : 2000).Append(')') },
				{ OracleDbType.Varchar2, (builder, type, size, precision) => builder.Append('(').Append(size > 0 && size <= 4000 ? size : 4000).Append(')') },
				{ OracleDbType.Raw, (builder, type, size, precision) => builder.Append('(').Append(size > 0 && size <= 2000 ? size : 2000).Append(')') }
			};
		}

		public static OracleDataTypesConverter Instance { get; } = new OracleDataTypesConverter();
	}

	/// <summary>
	/// Литералы Oracle: логические 1/0, строки N'...', даты TIMESTAMP/DATE, GUID как строка,
	/// двоичные данные HEXTORAW.
	/// </summary>
	internal sealed class OracleValueEscapeConverter : ValueEscapeConverter
	{
		public OracleValueEscapeConverter(Database database) : base(database)
		{
		}

		public override string Escape(bool value) => value ? "1" : "0";

		/// <summary>
		/// UTC values are turned into local time before formatting with milliseconds under the
		/// invariant culture. Local and Unspecified values are written unchanged.
		/// </summary>
		public override string Escape(DateTime value)
			=> "TIMESTAMP '" + (value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";

		public override string EscapeDate(DateTime value)
			=> "DATE '" + (value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "'";

		/// <summary>
		/// 1 day 2 h 3 min 4.5 s gives INTERVAL '1 02:03:04.500' DAY TO SECOND.
		/// </summary>
		public override string Escape(TimeSpan value)
			=> "INTERVAL '" + value.Days.ToString(CultureInfo.InvariantCulture) + " " + value.ToString(@"hh\:mm\:ss\.fff", CultureInfo.InvariantCulture) + "' DAY TO SECOND";

		public override string Escape(Guid value) => "'" + value.ToString() + "'";

		/// <summary>
		/// Bytes 0x0A and 0xFF give HEXTORAW('0AFF'), because BitConverter writes 0A-FF and the
		/// hyphens are removed.
		/// </summary>
		public override string Escape(byte[] value)
			=> value == null ? "NULL" : "HEXTORAW('" + BitConverter.ToString(value).Replace("-", "") + "')";
	}
}

namespace SelroLia.DOCs.SqlMapper.Providers.Oracle.Queries
{
	internal sealed class OracleCreateIndexQuery : CreateIndexQuery
	{
		public OracleCreateIndexQuery(Database database, string tableName, string indexName) : base(database, tableName, indexName)
		{
		}

		protected override IndexField CreateIndexField(string name, SortOrder sortOrder, bool nullsLast)
			=> new OracleIndexField(name, sortOrder, nullsLast);

		/// <summary>
		/// An index needs at least one column, hence the exception. IndexName and TableName are
		/// appended as given, and each field writes its own part through OracleIndexField.
		/// </summary>
		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			if (_fields.Count == 0)
				throw new InvalidOperationException("Empty index fields");

			builder.Append("CREATE");
			if (Unique)
				builder.Append(" UNIQUE");
			builder.Append(" INDEX ").Append(IndexName).Append(" ON ").Append(TableName).Append(" (");
			for (int i = 0; i < _fields.Count; i++)
			{
				if (i > 0)
					builder.Append(", ");
				_fields[i].BuildSql(builder);
			}
			builder.Append(')');
		}
	}

	internal sealed class OracleExistsSchemaItemQuery : ExistsSchemaItemQuery
	{
		public OracleExistsSchemaItemQuery(Database database, SchemaItems type, string name) : base(database, type, name)
		{
		}

		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			// GetClearName strips the naming decoration and the result is passed as a string
			// value, so it becomes a parameter or a literal depending on the context. COUNT(*)
			// yields zero when the item is missing.
			var name = ParameterProcessing.ConstructString(Database, context, Database.Naming.GetClearName(Name));
			switch (Type)
			{
				case SchemaItems.Index:
					builder.Append("SELECT COUNT(*) FROM USER_INDEXES WHERE INDEX_NAME = ").Append(name);
					break;
				case SchemaItems.UserTable:
					builder.Append("SELECT COUNT(*) FROM USER_TABLES WHERE TABLE_NAME = ").Append(name);
					break;
				default:
					throw new NotSupportedException(Type.ToString());
			}
		}
	}

	/// <summary>
	/// Удаление строк, совпадающих по всем полям с одной из строк набора:
	/// DELETE FROM таблица WHERE (поля) IN (SELECT ... FROM DUAL UNION ALL ...).
	/// </summary>
	internal sealed class OracleMultiDeleteQuery : MultiDeleteQuery
	{
		public OracleMultiDeleteQuery(Database database, string tableName) : base(database, tableName)
		{
		}

		/// <summary>
		/// Emits packetCount blocks of packetSize rows joined by semicolons, then one block for the
		/// rest. For example, rowCount 250, packetSize 100 and packetCount 2 give rows 0-99,
		/// 100-199 and 200-249.
		/// </summary>
		protected override void BuildPacketBlock(StringBuilder builder, SqlContext context, int packetSize, int packetCount, int rowCount, string tableName)
		{
			int startIndex = 0;
			for (int i = 0; i < packetCount; i++)
			{
				BuildBlock(builder, context, startIndex, packetSize, tableName);
				builder.Append(";\r\n");
				startIndex += packetSize;
			}

			BuildBlock(builder, context, startIndex, rowCount - startIndex, tableName);
		}

		/// <summary>
		/// Fields A, B and two rows give WHERE (A, B) IN (SELECT 1, 'x' FROM DUAL UNION ALL SELECT
		/// 2, 'y' FROM DUAL).
		/// </summary>
		protected override void BuildBlock(StringBuilder builder, SqlContext context, int startIndex, int packetSize, string tableName)
		{
			AppendQueryName(builder);
			builder.Append("DELETE FROM ").Append(TableName).Append("\r\nWHERE (");
			QueryConstructor.BuildFields(builder, _fields, field => field.Name);
			builder.Append(") IN (\r\n");
			for (int row = startIndex; row < startIndex + packetSize; row++)
			{
				if (row > startIndex)
					builder.Append("\r\n  UNION ALL ");
				builder.Append("SELECT ");
				for (int f = 0; f < _fields.Count; f++)
				{
					if (f > 0)
						builder.Append(", ");
					// GetEscapedString takes no context, so row values are written as literals
					// rather than added as parameters.
					builder.Append(_fields[f].GetEscapedString(Database, row));
				}
				builder.Append(" FROM DUAL");
			}
			builder.Append(')');
		}
	}
}
