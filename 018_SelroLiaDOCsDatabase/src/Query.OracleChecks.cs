using System;
using System.Data;
using System.Data.Common;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Database
{
	public abstract partial class Query
	{
		/// <summary>
		/// Есть ли в схеме пользователя Oracle таблица с таким именем (кавычки вокруг имени снимаются).
		/// </summary>
		protected bool CheckOracleTableExists(string tableName)
		{
			if (string.IsNullOrWhiteSpace(tableName))
				throw new ArgumentNullException(nameof(tableName));

			var table = CreateOracleNameParameter(tableName);
			return CountOracleRows($"SELECT COUNT(*) FROM USER_TABLES WHERE TABLE_NAME = {table.ParameterName}", table) > 0;
		}

		/// <summary>
		/// Есть ли у таблицы схемы пользователя Oracle столбец с таким именем (кавычки вокруг имен снимаются).
		/// </summary>
		protected bool CheckOracleFieldExists(string tableName, string fieldName)
		{
			if (string.IsNullOrWhiteSpace(tableName))
				throw new ArgumentNullException(nameof(tableName));
			if (string.IsNullOrWhiteSpace(fieldName))
				throw new ArgumentNullException(nameof(fieldName));

			var table = CreateOracleNameParameter(tableName);
			var field = CreateOracleNameParameter(fieldName);
			return CountOracleRows(
				$"SELECT COUNT(*) FROM USER_TAB_COLUMNS WHERE TABLE_NAME = {table.ParameterName} AND COLUMN_NAME = {field.ParameterName}",
				table, field) > 0;
		}

		private DbParameter CreateOracleNameParameter(string name)
		{
			string value = name.Trim().Trim('"');
			return Database.CreateParameter(ParameterTypeId.VarChar, value.Length, value, false, ParameterTypeId.VarChar, false);
		}

		private long CountOracleRows(string sql, params DbParameter[] parameters)
		{
			object result = Database.Execute(ExecuteType.Scalar, sql, parameters, CommandType.Text);
			return result == null || result is DBNull ? 0L : Convert.ToInt64(result);
		}
	}
}
