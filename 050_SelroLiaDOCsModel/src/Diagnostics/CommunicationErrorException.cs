using System;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Diagnostics
{
    /// <summary>
    /// Возникает, когда ответ длинный, или компьютер, на который пытаются соединиться модельные сервера, недоступен для модели.
    /// </summary>
    [Serializable]
    public class CommunicationErrorException : ModelCommunicationException
    {
        /// <summary>
        /// Инициализация нового экземпляра класса.
        /// </summary>
        /// <param name="innerException">Ошибка, приведшая к исключительной ситуации.</param>
        public CommunicationErrorException(Exception innerException)
            : base(Messages.CommunicationErrorExceptionMessage, innerException)
        {

        }
    }
}
