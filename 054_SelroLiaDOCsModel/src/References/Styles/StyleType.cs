namespace SelroLia.DOCs.Model.References.Styles
{
    /// <summary>
    /// Определяет тип классификатора "Стили".
    /// </summary>
    public class StyleType : Classes.ClassObject
    {
        /// <summary>
        /// Создает новый экземпляр типа <see cref="StyleType"/>.
        /// </summary>
        /// <param name="owner">Иерархия классов "Стили", которой принадлежит создаваемый класс.</param>
        internal StyleType(StyleTypes owner) : base(owner)
        {
        }

        /// <summary>
        /// Иерархия классов "Стили", которой принадлежит данный класс.
        /// </summary>
        public new StyleTypes Classes => (StyleTypes)base.Classes;

        /// <summary>
        /// Признак "Стиль Процесса выполнения".
        /// </summary>
        public bool IsProcessMonitorStyle => IsInherit(StyleTypes.Keys.ProcessMonitorStyle);
        
        /// <summary>
        /// Признак "Стиль Элемента графика".
        /// </summary>
        public bool IsSchemeElementStyle => IsInherit(StyleTypes.Keys.SchemeElementStyle);
    }
}
