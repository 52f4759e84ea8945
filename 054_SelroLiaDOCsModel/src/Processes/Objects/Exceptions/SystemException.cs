using System;

using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;

namespace SelroLia.DOCs.Model.Processes.Objects.Exceptions
{
    /// <summary>
    /// Ошибка системы работы с процессами.
    /// </summary>
    [Serializable]
    public class SystemException : NativeException
    {
        /// <summary>
        /// Создает новую ошибку системы работы с процессами.
        /// При сериализации/десериализации.
        /// </summary>
        public SystemException()
        {
            // Нужен конструктор без параметров для Serialization.
        }

        /// <summary>
        /// Создает новую ошибку системы работы с процессами.
        /// </summary>
        /// <param name="data">Данные собыия.</param>
        /// <param name="exception">Внутреннее исключение.</param>
        public SystemException(EventContextData data, Exception exception) : base(data, exception)
        {
            // Nothing.
        }

        /// <summary>
        /// Classifies this as an error. Derived classes may override this, unlike in SystemWarning,
        /// where the override is sealed.
        /// </summary>
        internal override NativeException.Type ExceptionType => NativeException.Type.Error;
    }
}
