using System;

namespace SelroLia.DOCs.Model.Processes.Objects.Exceptions.SystemExceptions
{
    /// <summary>
    /// Ошибка системы, которая хранит сразу несколько исключений.
    /// </summary>
    public class CompositeException : Exception, ISupportLinkedExceptions
    {
        /// <summary>
        /// Создает новое исключение.
        /// </summary>
        /// <param name="message">Сообщение для исключения.</param>
        /// <param name="innerException">Внутреннее исключение.</param>
        public CompositeException(string message, Exception innerException) : this(message, innerException, null)
        {
            // Nothing.
        }

        /// <summary>
        /// Создает новое исключение.
        /// </summary>
        /// <param name="message">Сообщение для исключения.</param>
        /// <param name="innerException">Внутреннее исключение.</param>
        /// <param name="linkedExceptions">Связанные исключения.</param>
        public CompositeException(string message, Exception innerException, Exception[] linkedExceptions) : base(message, innerException)
        {
            // A null array becomes an empty one, so readers of LinkedExceptions can enumerate it
            // without a null check.
            LinkedExceptions = linkedExceptions ?? Array.Empty<Exception>();
        }

        /// <summary>
        /// Связанные исключения.
        /// </summary>
        public Exception[] LinkedExceptions { get; }
    }
}
