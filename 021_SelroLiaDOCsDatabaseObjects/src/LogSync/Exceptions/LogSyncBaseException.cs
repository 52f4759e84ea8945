using System;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.Exceptions
{
    /// <summary>
    /// Базовый класс исключения в <see cref="LogSync{T}"/>.
    /// </summary>
    public class LogSyncBaseException : Exception
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="LogSyncBaseException"/>
        /// </summary>
        public LogSyncBaseException()
        {
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="LogSyncBaseException"/> 
        /// с помощью указанного сообщения об ошибке.
        /// </summary>
        /// <param name="message">Сообщение об ошибке, в котором объясняется причина возникновения исключения.</param>
        public LogSyncBaseException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="LogSyncBaseException"/> 
        /// с помощью указанного сообщения об ошибке и ссылки на внутреннее исключение, 
        /// которое стало причиной этого исключения.
        /// </summary>
        /// <param name="message">Сообщение об ошибке, в котором объясняется причина возникновения исключения.</param>
        /// <param name="innerException">Исключение, вызвавшее текущее исключение.</param>
        public LogSyncBaseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
