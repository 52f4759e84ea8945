using System;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Diagnostics;
using Resources = SelroLia.DOCs.Resources;

namespace SelroLia.DOCs.Model.Exceptions
{
	/// <summary>
	/// Исключение ошибки нарушения лимита (разрешенное кол-во подключений в указанный период с одного IP адреса).
	/// </summary>
	[Serializable]
	public class ConnectRateLimitExceededException : ServerErrorException
	{
		/// <summary>
		/// Only code in this assembly can create this exception. The message comes from resources
		/// and includes no address or limit value. The protected serialization constructor is
		/// required to restore this exception.
		/// </summary>
		internal ConnectRateLimitExceededException() : 
			base(Resources.Strings.Messages.ConnectRateLimitExceededError, FaultType.ConnectRateLimitExceeded)
		{
		}

		/// <summary>
		/// Конструктор для десериализации.
		/// </summary>
		/// <param name="serializationInfo">Данные сериализации.</param>
		/// <param name="streamingContext">Контекст сериализации.</param>
		protected ConnectRateLimitExceededException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext)
		{
		}
	}
}
