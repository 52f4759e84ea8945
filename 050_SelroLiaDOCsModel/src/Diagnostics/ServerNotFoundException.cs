using System;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Diagnostics
{
    /// <summary>
    /// Возникает, когда компьютер, на который пытаются соединиться модельные сервера, недоступен для модели.
    /// </summary>
    [Serializable]
    public class ServerNotFoundException : ModelCommunicationException
    {
        /// <summary>
        /// Инициализация нового экземпляра класса.
        /// </summary>
        /// <param name="server">Сервер, на который пытались соединиться.</param>
        /// <param name="innerException">Ошибка, приведшая к исключительной ситуации.</param>
        public ServerNotFoundException(string server, Exception innerException)
            : base(string.Format(Messages.ServerNotFoundExceptionMessage, server), innerException)
        {

        }
    }
}
