using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Errors;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Database
{
	/// <summary>
	/// Ошибка выполнения запроса на сервере БД: хранит текст запроса (с подставленными значениями
	/// параметров), тип сервера и исходное исключение провайдера.
	/// </summary>
	[Serializable]
	public class QueryExecuteException : Exception
	{
		public QueryExecuteException(DatabaseServerType databaseServer, string query, Exception innerException)
			: base(innerException?.Message, innerException)
		{
			DatabaseServer = databaseServer;
			Query = query;
		}

		/// <summary>
		/// Тип сервера БД, на котором выполнялся запрос.
		/// </summary>
		public DatabaseServerType DatabaseServer { get; }

		/// <summary>
		/// Текст запроса.
		/// </summary>
		public string Query { get; }

		/// <summary>
		/// Сообщение сервера БД.
		/// </summary>
		public string ErrorMessage => InnerException?.Message ?? Message;

		/// <summary>
		/// Вид ошибки по коду ошибки провайдера (потеря соединения, взаимоблокировка и т.п.).
		/// </summary>
		public DatabaseErrorType DatabaseErrorType => DatabaseGateway.GetErrorType(DatabaseServer, InnerException);

		public override string ToString() => base.ToString() + Environment.NewLine + "Query:" + Environment.NewLine + Query;
	}
}
