using System;

namespace SelroLia.DOCs.DatabaseToolkit
{
    /// <summary>
    /// Класс-исключение для ошибок резервирования.
    /// </summary>
    public class BackupProcessException : ArgumentException
    {
        /// <summary>
        /// Создание исключения из строки.
        /// </summary>
        /// <param name="message">Текст ошибки.</param>
        public BackupProcessException(string message) : base(message)
        {
        }

        /// <summary>
        /// Создание исключения из строки и инициализирующего исключения.
        /// </summary>
        /// <param name="message">Текст ошибки.</param>
        /// <param name="ex">Инициализирующее исключение.</param>
        public BackupProcessException(string message, Exception ex) : base(message, ex)
        {
        }
    }
}
