/*
 * Holds per-database settings: the default query timeout, row-reading flags, parameter padding and
 * loggers. PrepareContext pads a SqlContext with extra null parameters so its count is rounded up.
 * The CreateLog methods return a QueryLog only while logging is enabled, and null otherwise.
 */
using System;

namespace SelroLia.DOCs.SqlMapper.Databases {
	public sealed class DatabaseOptions {
		public int DefaultQueryTimeout { get; set; } = 180;
		public Database Database { get; }

		public bool ReadRowErrors { get; set; }
		public bool ClearTableEmptyRows { get; set; }
		public bool PaddingParametersExpansions { get; set; } = true;
		public QueryLoggers Loggers { get; } = new QueryLoggers();

		internal DatabaseOptions(Database database)
		{
			Database = database ?? throw new ArgumentNullException(nameof(database));
			// ClearTableEmptyRows starts from the database's details but can be changed
			// afterwards.
			ClearTableEmptyRows = database.Details.TableEndsEmptyRows;
		}

		/// <summary>
		/// A timeout of 0 means DefaultQueryTimeout is used, which is 180 unless changed.
		/// </summary>
		internal int GetQueryTimeout(int timeout) => timeout == 0 ? DefaultQueryTimeout : timeout;

		internal SqlContext PrepareContext(SqlContext context)
		{
			if (!PaddingParametersExpansions || context == null)
				return context;

			var parametersCount = context.Parameters?.Count ?? 0;
			if(parametersCount > 10)
				AddPaddingParameters(context, parametersCount);

			return context;
		}

		private static int GetPaddingCount(int parametersCount)
		{
			if (parametersCount <= 10) return 0;

			int paddingBlock;
			// Example: 23 parameters use a block of 10 and get 7 padding parameters, giving 30.
			// 160 parameters use a block of 50 and get 40, giving 200. More than 2000 get none.
			if (parametersCount <= 150)
				paddingBlock = 10;
			else if (parametersCount <= 750)
				paddingBlock = 50;
			else if (parametersCount <= 2000)
				paddingBlock = 100;
			else
				return 0;

			var paddingModulo = parametersCount % paddingBlock;
			if (paddingModulo != 0)
				return paddingBlock - paddingModulo;
			return 0;
		}

		private void AddPaddingParameters(SqlContext context, int parametersCount)
		{
			var paddingCount = GetPaddingCount(parametersCount);
			if (paddingCount == 0)
				return;

			// The padding parameters copy the last parameter's type and have null values. Their
			// names continue the numbering because Count grows with each Add.
			var dataType = context.Parameters[context.Parameters.Count - 1].Type;
			for (var i = 0; i < paddingCount; i++)
			{
				var parameter = new SqlParameter(Database.ParameterNaming.GetName(context.Parameters.Count + 1), null, dataType, true);
				context.Parameters.Add(parameter);
			}
		}

		#region CreateLog

		internal QueryLog CreateLog(String description) =>
			Loggers.Enable ? new QueryLog(Loggers, description) : null;

		internal QueryLog CreateReadLog(String description) =>
			Loggers.Enable ? new QueryLog(Loggers, $"{description} [read]") : null;

		/// <summary>
		/// packetNumber is incremented only when logging is enabled, and before use. A caller's 0
		/// gives "[read packet 1]" and leaves 1 in the variable.
		/// </summary>
		internal QueryLog CreateReadLog(String description, ref Int32 packetNumber) =>
			Loggers.Enable ? new QueryLog(Loggers, $"{description} [read packet {++packetNumber}]") : null;

		#endregion
	}
}
