using System;

namespace SelroLia.DOCs.SqlMapper.Exceptions
{
	/// <summary>
	/// Не удалось открыть соединение с базой данных; исходная ошибка поставщика - во внутреннем исключении.
	/// </summary>
	[Serializable]
	public class OpenDatabaseConnectionException : Exception
	{
		public OpenDatabaseConnectionException(Exception innerException)
			: base("Failed to open database connection: " + innerException?.Message, innerException)
		{
		}
	}
}
