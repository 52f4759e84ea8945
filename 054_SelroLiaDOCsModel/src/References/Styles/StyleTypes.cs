using System;

using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Styles
{
    /// <summary>
    /// Представляет иерархию классов классификатора "Стили".
    /// </summary>
    public class StyleTypes : Classes.SpecialClassTree<StyleType>
    {
        /// <summary>
        /// Fixed ids of the two root style classes; StyleType.IsInherit and the Find properties
        /// below rely on them.
        /// </summary>
        public class Keys
        {
            public static readonly Guid ProcessMonitorStyle = new Guid("bb2b5daf-876a-4f83-a488-1abdc42e72a3");
            public static readonly Guid SchemeElementStyle = new Guid("a75d1a0b-e279-4d90-b340-f6d2cd042cea");
        }

        /// <summary>
        /// Создает новый экземпляр <see cref="StyleTypes"/>.
        /// </summary>
        /// <param name="group">Группа параметров классификатора "Стили".</param>
        internal StyleTypes(ParameterGroup group) : base(group)
        {
        }

        /// <summary>
        /// Создает новый экземпляр типа классификатора "Стили".
        /// </summary>
        /// <param name="classGuid">Системный идентификатор класса в классификаторе "Стили".</param>
        /// <returns>Новый экземпляр типа классификатора "Стили".</returns>
        protected override StyleType CreateClassObject(Guid classGuid)
        {
            // Every class in the tree gets the same StyleType, whatever the Guid; its kind comes
            // later from inheritance, not from this factory.
            return new StyleType(this);
        }

        /// <summary>
        /// Класс объектов классификатора "Стили", определяющих стили для элементов процесса выполнения.
        /// </summary>
        public StyleType ProcessMonitorStyle => base.Find(Keys.ProcessMonitorStyle);
        /// <summary>
        /// Класс объектов классификатора "Стили", определяющих стили для элементов графика.
        /// </summary>
        public StyleType SchemeElementStyle => base.Find(Keys.SchemeElementStyle);
    }
}
