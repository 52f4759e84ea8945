using System;

namespace SelroLia.DOCs.Model.Diagnostics
{
	/// <summary>
	/// Базовый класс, описывающий любое исключение, возникающее при коммуникации клиента и сервера.
	/// При возникновении сбои со стороны клиента, будет выкинуто исключение <see cref="ClientErrorException"/>,
	/// со стороны сервера — <see cref="ServerErrorException"/>, при сбое со связью между ними — <see cref="CommunicationFailedException"/>.
	/// </summary>
	[Serializable]
	public abstract class ModelCommunicationException : Exception
	{
		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ModelCommunicationException"/>.
		/// </summary>
		/// <param name="message">Текст ошибки.</param>
		/// <param name="innerException"> Исключение, вызвавшее текущее исключение; параметр не задан, если текущее исключение создано не при обработке другого исключения.</param>
		public ModelCommunicationException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
