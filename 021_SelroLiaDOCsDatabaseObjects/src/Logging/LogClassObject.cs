using System;
using System.Diagnostics;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    /// <summary>
    /// Класс, описывающий информацию о классе в журнале
    /// </summary>
    [DebuggerDisplay("Id: {Id}; Guid: {Guid}; Name: {Name}")]
    public sealed class LogClassObject
    {
        /// <summary>
        /// Defaults to an empty string so Empty never has a null name.
        /// </summary>
        public string Name { get; } = string.Empty;

        /// <summary>
        /// Инициализация экземпляра классом <see cref="LogClassObject"/>
        /// </summary>
        /// <param name="sourceClass">Класс из которого будут взяты данные</param>
        public LogClassObject(ClassObject sourceClass)
        {
            // Null is rejected here; use Empty for the absence of a class.
            if (sourceClass == null)
            {
                throw new ArgumentNullException(nameof(sourceClass));
            }

            Id = sourceClass.Key.Id;
            Guid = sourceClass.Key.Guid;
            Name = sourceClass.Name;
        }

        /// <summary>
        /// Инициализация экземпляра пустым классом
        /// </summary>
        private LogClassObject()
        {
        }

        /// <summary>
        /// Id and Guid stay 0 and Guid.Empty in an Empty instance.
        /// </summary>
        public int Id { get; }

        public Guid Guid { get; }

        /// <summary>
        /// Получить пустое значение
        /// </summary>
        public static LogClassObject Empty => new LogClassObject();
    }
}
