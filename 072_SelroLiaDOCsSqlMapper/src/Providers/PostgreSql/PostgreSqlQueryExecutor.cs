/*
 * Runs mapper queries over Npgsql. The connection string comes from PostgreSqlConnectionString and
 * connections are NpgsqlConnection objects. Each mapper parameter becomes an NpgsqlParameter typed
 * through PostgreSqlDataTypesConverter.
 */
using System;
using System.Data.Common;

using Npgsql;

using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Internal;

namespace SelroLia.DOCs.SqlMapper.Providers.PostgreSql
{
	internal sealed class PostgreSqlQueryExecutor : QueryExecutor
	{
		public PostgreSqlQueryExecutor(ConnectionParameters parameters) : base(parameters)
		{
		}

		protected override string BuildConnectionString()
		{
			return PostgreSqlConnectionString.Build(Parameters);
		}

		protected override DbConnection CreateConnection()
		{
			return new NpgsqlConnection(ConnectionString);
		}

		protected override DbParameter CreateParameter(SqlParameter parameter)
		{
			var converter = PostgreSqlDataTypesConverter.Instance;
			// The NpgsqlDbType comes from the mapper type, not the value, so the byte widening
			// below keeps the value and the declared Smallint in step. Null is sent as
			// DBNull.Value.
			var paramType = converter.GetDbType(parameter.Type);
			var value = parameter.Value;
			// байт хранится как smallint
			if (value is byte b)
				value = (short)b;

			var param = new NpgsqlParameter(parameter.Name, paramType)
			{
				Value = value ?? DBNull.Value,
				IsNullable = parameter.Nullable
			};

			if (parameter.MaxSize > 0)
				param.Size = parameter.MaxSize;

			return param;
		}

		public override DatabaseDetails GetDetails()
		{
			return PostgreSqlDatabaseDetailsBuilder.Create(Parameters, this);
		}
	}
}
