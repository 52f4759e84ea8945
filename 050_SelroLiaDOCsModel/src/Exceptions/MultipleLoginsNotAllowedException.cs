using System;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Diagnostics;
using Resources = SelroLia.DOCs.Resources;

namespace SelroLia.DOCs.Model.Exceptions
{
	/// <summary>
	/// Исключение ошибки доступа. Данный клиент уже подключен.
	/// </summary>
	[Serializable]
	public class MultipleLoginsNotAllowedException : ServerErrorException
	{
		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="MultipleLoginsNotAllowedException"/>.
		/// </summary>
		/// <param name="existingWorkspace">Рабочее пространство с которым был осуществлен вход.</param>
		public MultipleLoginsNotAllowedException(string existingWorkspace) : 
			base(string.Format(Resources.Strings.Messages.MultipleLoginsNotAllowedError, existingWorkspace), FaultType.MultipleLoginsNotAllowed)
		{
		}

		/// <summary>
		/// Конструктор для десериализации.
		/// </summary>
		/// <param name="serializationInfo">Данные сериализации.</param>
		/// <param name="streamingContext">Контекст сериализации.</param>
		protected MultipleLoginsNotAllowedException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext)
		{
		}
	}
}
