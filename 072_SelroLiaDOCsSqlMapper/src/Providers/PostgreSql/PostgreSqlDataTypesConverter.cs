/*
 * Maps between the mapper's DataTypes, Npgsql's NpgsqlDbType and PostgreSQL type names, both for
 * reading column metadata and for writing parameters and DDL. The six tables are filled once in
 * the private constructor behind the shared Instance. PostgreSqlQueryExecutor.CreateParameter uses
 * that instance to pick each parameter's NpgsqlDbType. Writing uses one name per type, while
 * reading also accepts common aliases.
 */
using System;
using System.Collections.Generic;
using System.Text;

using NpgsqlTypes;

using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Providers.PostgreSql
{
	internal sealed class PostgreSqlDataTypesConverter : DataTypesConverter<NpgsqlDbType>
	{
		private PostgreSqlDataTypesConverter()
		{
			_typeNames = new Dictionary<NpgsqlDbType, string>
			{
				{ NpgsqlDbType.Boolean, "boolean" },
				{ NpgsqlDbType.Smallint, "smallint" },
				{ NpgsqlDbType.Integer, "integer" },
				{ NpgsqlDbType.Bigint, "bigint" },
				{ NpgsqlDbType.Real, "real" },
				{ NpgsqlDbType.Double, "double precision" },
				{ NpgsqlDbType.Numeric, "numeric" },
				{ NpgsqlDbType.Varchar, "varchar" },
				{ NpgsqlDbType.Text, "text" },
				{ NpgsqlDbType.Uuid, "uuid" },
				{ NpgsqlDbType.Timestamp, "timestamp" },
				{ NpgsqlDbType.Date, "date" },
				{ NpgsqlDbType.Time, "time" },
				{ NpgsqlDbType.Interval, "interval" },
				{ NpgsqlDbType.Bytea, "bytea" }
			};

			// Matching is case-insensitive, so INT4 and int4 both give Integer. Long forms such as
			// timestamp without time zone and short aliases such as int8 are both accepted.
			_nameTypes = new Dictionary<string, NpgsqlDbType>(StringComparer.InvariantCultureIgnoreCase)
			{
				{ "boolean", NpgsqlDbType.Boolean },
				{ "bool", NpgsqlDbType.Boolean },
				{ "smallint", NpgsqlDbType.Smallint },
				{ "int2", NpgsqlDbType.Smallint },
				{ "integer", NpgsqlDbType.Integer },
				{ "int", NpgsqlDbType.Integer },
				{ "int4", NpgsqlDbType.Integer },
				{ "bigint", NpgsqlDbType.Bigint },
				{ "int8", NpgsqlDbType.Bigint },
				{ "real", NpgsqlDbType.Real },
				{ "float4", NpgsqlDbType.Real },
				{ "double precision", NpgsqlDbType.Double },
				{ "float8", NpgsqlDbType.Double },
				{ "numeric", NpgsqlDbType.Numeric },
				{ "decimal", NpgsqlDbType.Numeric },
				{ "character varying", NpgsqlDbType.Varchar },
				{ "varchar", NpgsqlDbType.Varchar },
				{ "text", NpgsqlDbType.Text },
				{ "uuid", NpgsqlDbType.Uuid },
				{ "timestamp", NpgsqlDbType.Timestamp },
				{ "timestamp without time zone", NpgsqlDbType.Timestamp },
				{ "date", NpgsqlDbType.Date },
				{ "time", NpgsqlDbType.Time },
				{ "time without time zone", NpgsqlDbType.Time },
				{ "interval", NpgsqlDbType.Interval },
				{ "bytea", NpgsqlDbType.Bytea }
			};

			// Byte has no PostgreSQL type of its own and goes to Smallint, which is why the
			// executor widens byte values to short. Strings are written as Varchar, not Text.
			_types = new Dictionary<DataTypes, NpgsqlDbType>
			{
				{ DataTypes.Bool, NpgsqlDbType.Boolean },
				{ DataTypes.Byte, NpgsqlDbType.Smallint },
				{ DataTypes.Short, NpgsqlDbType.Smallint },
				{ DataTypes.Int, NpgsqlDbType.Integer },
				{ DataTypes.Long, NpgsqlDbType.Bigint },
				{ DataTypes.Float, NpgsqlDbType.Real },
				{ DataTypes.Double, NpgsqlDbType.Double },
				{ DataTypes.Decimal, NpgsqlDbType.Numeric },
				{ DataTypes.String, NpgsqlDbType.Varchar },
				{ DataTypes.Guid, NpgsqlDbType.Uuid },
				{ DataTypes.DateTime, NpgsqlDbType.Timestamp },
				{ DataTypes.Date, NpgsqlDbType.Date },
				{ DataTypes.Time, NpgsqlDbType.Time },
				{ DataTypes.TimeSpan, NpgsqlDbType.Interval },
				{ DataTypes.ByteArray, NpgsqlDbType.Bytea }
			};

			// Reading is lossy where writing widened. Smallint reads back as Short, never Byte,
			// and both Varchar and Text read as String.
			_dbTypes = new Dictionary<NpgsqlDbType, DataTypes>
			{
				{ NpgsqlDbType.Boolean, DataTypes.Bool },
				{ NpgsqlDbType.Smallint, DataTypes.Short },
				{ NpgsqlDbType.Integer, DataTypes.Int },
				{ NpgsqlDbType.Bigint, DataTypes.Long },
				{ NpgsqlDbType.Real, DataTypes.Float },
				{ NpgsqlDbType.Double, DataTypes.Double },
				{ NpgsqlDbType.Numeric, DataTypes.Decimal },
				{ NpgsqlDbType.Varchar, DataTypes.String },
				{ NpgsqlDbType.Text, DataTypes.String },
				{ NpgsqlDbType.Uuid, DataTypes.Guid },
				{ NpgsqlDbType.Timestamp, DataTypes.DateTime },
				{ NpgsqlDbType.Date, DataTypes.Date },
				{ NpgsqlDbType.Time, DataTypes.Time },
				{ NpgsqlDbType.Interval, DataTypes.TimeSpan },
				{ NpgsqlDbType.Bytea, DataTypes.ByteArray }
			};

			// Numeric, Text, Timestamp, Date, Time, Interval and Bytea have no entry here.
			_maxSizes = new Dictionary<NpgsqlDbType, int>
			{
				{ NpgsqlDbType.Boolean, 1 },
				{ NpgsqlDbType.Smallint, 2 },
				{ NpgsqlDbType.Integer, 4 },
				{ NpgsqlDbType.Bigint, 8 },
				{ NpgsqlDbType.Real, 4 },
				{ NpgsqlDbType.Double, 8 },
				{ NpgsqlDbType.Uuid, 16 },
				{ NpgsqlDbType.Varchar, 10485760 }
			};

			// Varchar with size 50 gives (50). Numeric with size 18 and precision 4 gives (18, 4),
			// and a precision of zero or less is written as 0.
			_appendTypeOptions = new Dictionary<NpgsqlDbType, Action<StringBuilder, NpgsqlDbType, int, int>>
			{
				// varchar(n); без размера - без ограничения длины
				{ NpgsqlDbType.Varchar, (builder, type, size, precision) => { if (size > 0) builder.Append('(').Append(size).Append(')'); } },
				// numeric(точность, масштаб)
				{ NpgsqlDbType.Numeric, (builder, type, size, precision) => { if (size > 0) builder.Append('(').Append(size).Append(", ").Append(precision > 0 ? precision : 0).Append(')'); } }
			};
		}

		public static PostgreSqlDataTypesConverter Instance { get; } = new PostgreSqlDataTypesConverter();
	}
}
