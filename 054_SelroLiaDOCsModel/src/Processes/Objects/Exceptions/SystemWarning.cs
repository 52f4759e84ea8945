using System;

using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;

namespace SelroLia.DOCs.Model.Processes.Objects.Exceptions
{
    /// <summary>
    /// Предупреждение системы работы с процессами.
    /// </summary>
    [Serializable]
    public class SystemWarning : NativeException
    {
        /// <summary>
        /// Создает новое предупреждение системы работы с процессами.
        /// При сериализации/десериализации.
        /// </summary>
        public SystemWarning()
        {
            // Нужен конструктор без параметров для Serialization.
        }

        /// <summary>
        /// Создает новое предупреждение системы работы с процессами.
        /// </summary>
        /// <param name="data">Данные собыия.</param>
        /// <param name="exception">Внутреннее исключение.</param>
        public SystemWarning(EventContextData data, Exception exception) : base(data, exception)
        {
            // Nothing.
        }

        /// <summary>
        /// Sealed, so every class derived from SystemWarning is always classified as a warning.
        /// </summary>
        internal sealed override NativeException.Type ExceptionType => NativeException.Type.Warning;
    }
}
