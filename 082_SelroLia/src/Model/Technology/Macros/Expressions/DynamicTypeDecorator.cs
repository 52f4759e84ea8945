using System;

using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.Model.Technology.Macros.Expressions.CadAccessors;


namespace SelroLia.Model.Technology.Macros.Expressions
{
    /// <summary>
    /// Декоратор для аксессоров к параметрам чертежа, элемента внесённого на чертеж или объекта-чертежа
    /// необходим для изменения вывода параметров сложного типа.
    /// </summary>
    public class DynamicTypeDecorator : MarshalByRefObject
    {
        /// <summary>
        /// Создает новый экземпляр класса <see cref="DynamicTypeDecorator"/>.
        /// </summary>
        /// <param name="value">Аксессор к вычисленному параметру.</param>
        /// <exception cref="ArgumentNullException">Переданный аксессор не может быть <b>null</b>.</exception> 
        public DynamicTypeDecorator(DynamicType value)
        {
            // A decorator always wraps a value; Отображать and ToString format Value without a
            // null check.
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            Value = value;
        }

        /// <summary>
        /// Вычисленный параметр.
        /// </summary>
        /// <returns>Вычисленный параметр сложного типа..</returns>
        public DynamicType Value { get; }

        /// <summary>
        /// Возвращает значение, отображающее на текст в виде строки.
        /// </summary>
        /// <returns>Обёртка для значения.</returns>
        public DynamicType Отображать => (DynamicType)String.Format("\u200B{0}\u200B", Value);

        /// <summary>
        /// Возвращает пустую строку.
        /// </summary>
        /// <returns>Пустая строка.</returns>
        public DynamicType НеОтображать => (DynamicType)String.Empty;


        /// <summary>
        ///  Возвращает значение, которое определяет, будет ли удаленный объект отключен для каждого переданного параметра
        /// </summary>
        /// <returns>null если удаленный объект должен быть отключен для каждого параметра в соответствии с конкретным параметром.</returns>
        public override Object InitializeLifetimeService()
        {
            // Returning null gives this remoting object an infinite lease, so it stays reachable
            // for as long as the expression holds it.
            return null;
        }

        /// <summary>
        /// Возвращает строку, представляющую текущий объект.
        /// </summary>
        /// <returns><see cref="string"/>, представляющая текущий объект.</returns>
        public override string ToString()
        {
            return String.Format(@"{0}", Value);
        }
    }
}
