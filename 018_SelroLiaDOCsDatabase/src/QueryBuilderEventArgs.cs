using System;

using SelroLia.DOCs.Common.Encryption;

namespace SelroLia.DOCs.Database
{
	/// <summary>
	/// Аргументы события выполнения запроса
	/// </summary>
	public class QueryBuilderEventArgs : EventArgs
	{
		/// <summary>
		/// Текст запроса
		/// </summary>
		public string Query { get; set; }

		/// <summary>
		/// The array reference is shared, so Clone passes it on without copying.
		/// </summary>
		public System.Data.Common.DbParameter[] Parameters { get; set; }

		public bool Procedure { get; set; }

		/// <summary>
		/// Время начала выполнения запроса
		/// </summary>
		public DateTime StartTime { get; set; }

		/// <summary>
		/// Время окончания выполнения запроса
		/// </summary>
		public DateTime EndTime { get; set; }

		/// <summary>
		/// Таймаут выполнения запроса
		/// </summary>
		public int CommandTimeout { get; set; }

		/// <summary>
		/// Ошибка выполнения запроса (если она есть)
		/// </summary>
		public Exception Exception { get; set; }

		/// <summary>
		/// Создает копию аргументов события
		/// </summary>
		/// <returns></returns>
		public QueryBuilderEventArgs Clone(bool maskSql)
		{
			// A shallow copy. Only Query may change, being masked when maskSql is set. Parameters
			// and Exception are shared with the source.
			return new QueryBuilderEventArgs
			{
				Query = maskSql ? Encryptor.MaskSQL(Query) : Query,
				Parameters = Parameters,
				Procedure = Procedure,
				StartTime = StartTime,
				EndTime = EndTime,
				CommandTimeout = CommandTimeout,
				Exception = Exception
			};
		}
	}
}
