using System;

namespace SelroLia.Model.Technology.Macros.Expressions
{
    /// <summary>
    /// Класс атрибута, отвечающего за выборку свойств из типизированных объектов.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class DynamicPropertyAttribute : Attribute
    {
        /// <summary>
        /// Создает новый экземпляр класса <see cref="DynamicPropertyAttribute"/>.
        /// </summary>
        public DynamicPropertyAttribute()
        {
        }

        /// <summary>
        /// Получает или задает число, используемое для упорядочивания параметров.
        /// </summary>
        /// <returns>Число, которое используется для упорядочивания параметров. Значение по умолчанию: 0.</returns>
        public int Order { get; set; }

        /// <summary>
        /// Имя параметра, отображаемое пользователю.
        /// </summary>
        public string DisplayName { get; set; }
    }
}
