/*
 * SQL Server implementation of the query executor. It builds the connection string from the
 * connection parameters, opens SqlConnection objects on it, and converts the mapper's own
 * parameter objects into SqlClient parameters. Database details are delegated to the SQL Server
 * details builder, which receives this executor.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Internal;
using SelroLia.DOCs.SqlMapper.Providers.SqlServer.Queries;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SqlServer
{
	internal sealed class SqlServerQueryExecutor : QueryExecutor
	{
		#region ctors

		public SqlServerQueryExecutor(ConnectionParameters parameters)
			: base(parameters)
		{
		}

		#endregion

		#region QueryExecutor members

		protected override string BuildConnectionString()
		{
			return SqlServerConnectionString.Build(this.Parameters);
		}

		protected override DbConnection CreateConnection()
		{
			return new SqlConnection(this.ConnectionString);
		}

		protected override DbParameter CreateParameter(Databases.SqlParameter parameter)
		{
			SqlDbType dataType = SqlServerDataTypesConverter.Instance.GetDbType(parameter.Type);
			// A MaxSize of zero or less falls back to the converter's maximum size for the mapped
			// SqlDbType.
			int maxSize = parameter.MaxSize > 0 ? parameter.MaxSize : SqlServerDataTypesConverter.Instance.GetMaxSize(dataType);

            return new System.Data.SqlClient.SqlParameter(parameter.Name, dataType, maxSize)
			{
				Value = parameter.Value ?? (object)DBNull.Value,
				IsNullable = parameter.Nullable
			};
		}

		public override DatabaseDetails GetDetails()
		{
			return SqlServerDatabaseDetailsBuilder.Create(this.Parameters, this);
		}

		#endregion
	}
}
