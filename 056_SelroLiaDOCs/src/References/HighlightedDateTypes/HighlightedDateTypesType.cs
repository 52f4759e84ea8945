using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.References.HighlightedDateTypes
{
	/// <summary>
	/// Предоставляет методы работы с классом типизированного объекта справочника "Типы выделения дат".
	/// </summary>
	public class HighlightedDateTypesType : ClassObject
	{
		internal HighlightedDateTypesType(HighlightedDateTypesTypes owner)
			: base(owner)
		{

		}

		/// <summary>
		/// Получает класс объектов типа дерево классов, к которому принадлежит класс.
		/// </summary>
		/// <value>Класс объектов типа дерево классов, к которому принадлежит класс.</value>
		public HighlightedDateTypesTypes Classes
		{
			get { return (HighlightedDateTypesTypes)base.Classes; }
		}

		/// <summary>
		/// Получает значение, показывающее, является ли класс типом объекта выделения даты.
		/// </summary>
		public bool IsHighlightedDateType
		{
			// IsInherit is true for the key class itself and for its descendants. All four checks
			// work this way.
			get { return IsInherit(HighlightedDateTypesTypes.Keys.HighlightedDateType); }
		}

		/// <summary>
		/// Получает значение, показывающее, является ли класс типом интервального выделения даты.
		/// </summary>
		public bool IsIntervalHighlightedDateType
		{
			get { return IsInherit(HighlightedDateTypesTypes.Keys.IntervalHighlightedDateType); }
		}

		/// <summary>
		/// Получает значение, показывающее, является ли класс типом составного выделения даты.
		/// </summary>
		public bool IsCompositeHighlightedDateType
		{
			get { return IsInherit(HighlightedDateTypesTypes.Keys.CompositeHighlightedDateType); }
		}

		/// <summary>
		/// Получает значение, показывающее, является ли класс типом выделения одиночной даты.
		/// </summary>
		public bool IsSingleHighlightedDateType
		{
			get { return IsInherit(HighlightedDateTypesTypes.Keys.SingleHighlightedDateType); }
		}
	}
}
