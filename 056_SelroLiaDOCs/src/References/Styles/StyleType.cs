using SelroLia.DOCs.Model.Classes;
namespace SelroLia.DOCs.References.Styles
{
	/// <summary>
	/// Style class node. Each Is* flag tests inheritance from one key in StyleTypes.Keys. A type
	/// can satisfy several flags, so callers that dispatch on them depend on the order in which
	/// they are tested.
	/// </summary>
	public class StyleType : ClassObject
	{
		internal StyleType(StyleTypes owner)
			: base((ClassTree)owner)
		{
		}
		
		public StyleTypes Classes
		{
			get
			{
				return (StyleTypes)base.Classes;
			}
		}
        /// <summary>
        /// Признак того, что тип <Тип "Параметры объекта"> является наследником типа <Стиль объекта плана>
        /// </summary>
        public bool IsStyleReferenceObject
        {
            get
            {
                // Inheritance includes descendants, so this key is true for any type under it.
                return IsInherit(StyleTypes.Keys.StyleReferenceObject);
            }
        }
        /// <summary>
        /// Признак того, что тип <Тип "Параметры диаграммы"> является наследником типа <Стиль диаграммы>
        /// </summary>
        public bool IsStyleChartObject
        {
            get
            {
                return IsInherit(StyleTypes.Keys.StyleChartObject);
            }
        }
        /// <summary>
        /// Признак того, что тип <Тип "Параметры выделения даты"> является наследником типа <Тип "Стиль выделения даты">
        /// </summary>
        public bool IsStyleHighlightedDateObject
        {
            get
            {
                return IsInherit(StyleTypes.Keys.StyleHighlightedDateObject);
            }
        }
        /// <summary>
        /// Признак того, что тип <Тип "Параметры стиля для связи"> является наследником типа <Стиль связи объекта плана>
        /// </summary>
        public bool IsStyleLinkObject
        {
            get
            {
                return IsInherit(StyleTypes.Keys.StyleLinkObject);
            }
        }
        /// <summary>
        /// Признак того, что тип <Тип "Параметры стиля для элемента плана"> является наследником типа <Тип "Параметры стиля объекта плана">
        /// </summary>
        public bool IsStyleObject
        {
            get
            {
                return IsInherit(StyleTypes.Keys.StyleObject);
            }
        }
        /// <summary>
        /// Признак того, что тип <Тип "Параметры стиля для дорожной карты"> является наследником типа <Тип "Параметры стиля дорожной карты">
        /// </summary>
        public bool IsStyleRoadMapElementObject
        {
            get
            {
                // Tested first by StylesReference, so road-map types never reach the more general
                // element-style branch.
                return IsInherit(StyleTypes.Keys.StyleRoadMapElementObject);
            }
        }
        /// <summary>
        /// Признак того, что тип <Тип "Параметры стиля для ресурса"> является наследником типа <Тип "Параметры стиля для ресурса">
        /// </summary>
        public bool IsStyleResourcesObject
        {
            get
            {
                // This flag is only reached in StylesReference if no earlier flag matched, and
                // IsStyleReferenceObject is tested before it.
                return IsInherit(StyleTypes.Keys.StyleResourcesObject);
            }
        }
        /// <summary>
        /// Признак того, что тип <Тип "Параметры подписи объекта плана"> является наследником типа <Тип "Параметры подписи объекта">
        /// </summary>
        public bool IsStyleLabelObject
        {
            get
            {
                return IsInherit(StyleTypes.Keys.StyleLabelObject);
            }
        }
        /// <summary>
        /// Признак того, что тип <Тип "Параметры стиля для рабочей загрузки перетаскивания ресурса"> является наследником типа <Тип "Параметры стиля для рабочей загрузки перетаскивания ресурса">
        /// </summary>
        public bool IsResourceUsagesOrderStyleObject
        {
            get
            {
                return IsInherit(StyleTypes.Keys.ResourceUsagesOrderStyleObject);
            }
        }
        /// <summary>
        /// Признак того, что тип <Тип "Параметры агрегированной рабочей загрузки ресурса"> является наследником типа <Тип "Параметры агрегированной рабочей загрузки ресурса">
        /// </summary>
        public bool IsGroupUsedStyleObject
        {
            get
            {
                return IsInherit(StyleTypes.Keys.GroupUsedStyleObject);
            }
        }
	}
}
