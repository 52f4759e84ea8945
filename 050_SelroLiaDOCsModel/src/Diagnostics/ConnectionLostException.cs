using System;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Diagnostics
{
    /// <summary>
    /// Возникает, когда компьютер, на который пытаются соединиться модельные сервера, недоступен для модели.
    /// </summary>
    [Serializable]
    public class ConnectionLostException : ModelCommunicationException
    {
        /// <summary>
        /// Инициализация нового экземпляра класса.
        /// </summary>
        /// <param name="innerException">Ошибка, приведшая к исключительной ситуации.</param>
        public ConnectionLostException(Exception innerException)
            : base(Messages.ConnectionLostExceptionMessage, innerException)
        {

        }
    }
}
