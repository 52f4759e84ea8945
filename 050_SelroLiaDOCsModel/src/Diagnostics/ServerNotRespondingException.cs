using System;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Diagnostics
{
    /// <summary>
    /// Возникает, когда ответ длинный, или компьютер, на который пытаются соединиться модельные сервера, недоступен для модели.
    /// </summary>
    [Serializable]
    public class ServerNotRespondingException : ModelCommunicationException
    {
        /// <summary>
        /// Инициализация нового экземпляра класса.
        /// </summary>
        /// <param name="server">Сервер, на который пытались соединиться.</param>
        /// <param name="innerException">Ошибка, приведшая к исключительной ситуации.</param>
        public ServerNotRespondingException(string server, Exception innerException)
            : base(string.Format(Messages.ServerNotRespondingExceptionMessage, server), innerException)
        {

        }
    }
}
