using System;
using System.Data.Common;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Queries
{
	/// <summary>
	/// План выполнения запроса-владельца (EXPLAIN и аналоги поставщиков). Результат - текст плана:
	/// строки результата сервера, по одной на строку текста.
	/// </summary>
	public abstract class ExplainQuery : Query, ICommandQuery
	{
		protected ExplainQuery(Database database, Query owner) : base(database, owner ?? throw new ArgumentNullException(nameof(owner)))
		{
		}

		/// <summary>
		/// Выполнить запрос и получить фактическую статистику выполнения.
		/// </summary>
		public bool LiveStatistics { get; set; }

		/// <summary>
		/// Вызывающий хочет открыть план в средстве просмотра.
		/// </summary>
		public bool OpenPlanInViewer { get; set; }

		public override string Description => "EXPLAIN " + Owner.Description;

		public async Task<string> RunAsync(int timeout = 0, CancellationToken token = default)
		{
			var (sql, context) = BuildSql();
			return await Database.GetAsync(sql, ReadPlan, context, timeout, Description, token).ConfigureAwait(false);
		}

		private static string ReadPlan(DbDataReader reader)
		{
			var plan = new StringBuilder();
			do
			{
				while (reader.Read())
				{
					for (int i = 0; i < reader.FieldCount; i++)
					{
						if (i > 0)
							plan.Append('\t');
						if (!reader.IsDBNull(i))
							plan.Append(Convert.ToString(reader.GetValue(i)));
					}
					plan.AppendLine();
				}
			}
			while (reader.NextResult());

			return plan.ToString();
		}
	}
}
