using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.HighlightedDateTypes
{
	/// <summary>
	/// Предоставляет методы работы с деревом объектов типа "Типы выделения дат".
	/// </summary>
	public class HighlightedDateTypesTypes : SpecialClassTree<HighlightedDateTypesType>
	{
		internal HighlightedDateTypesTypes(ParameterGroup group)
			: base(group)
		{
		}

		/// <summary>
		/// Получает класс объектов типа "Тип выделения даты" для соответствующего дерева классов.
		/// </summary>
		/// <value>Класс объектов типа "Тип выделения даты" для соответствующего дерева классов.</value>
		public HighlightedDateTypesType HighlightedDateType
		{
			// Find returns the class with this key from this tree and is looked up on every
			// access.
			get { return Find(Keys.HighlightedDateType); }
		}

		/// <summary>
		/// Получает класс объектов типа "Тип выделения интервала даты" для соответствующего дерева классов.
		/// </summary>
		/// <value>Класс объектов типа "Тип выделения интервала даты" для соответствующего дерева классов.</value>
		public HighlightedDateTypesType IntervalHighlightedDateType
		{
			get { return Find(Keys.IntervalHighlightedDateType); }
		}

		/// <summary>
		/// Получает класс объектов типа "Тип выделения составной даты" для соответствующего дерева классов.
		/// </summary>
		/// <value>Класс объектов типа "Тип выделения составной даты" для соответствующего дерева классов.</value>
		public HighlightedDateTypesType CompositeHighlightedDateType
		{
			get { return Find(Keys.CompositeHighlightedDateType); }
		}

		/// <summary>
		/// Получает класс объектов типа "Тип выделения одиночной даты" для соответствующего дерева классов.
		/// </summary>
		/// <value>Класс объектов типа "Тип выделения одиночной даты" для соответствующего дерева классов.</value>
		public HighlightedDateTypesType SingleHighlightedDateType
		{
			get { return Find(Keys.SingleHighlightedDateType); }
		}

		/// <summary>
		/// Предоставляет список ключей классов объектов справочника "Типы выделения дат"
		/// </summary>
		public class Keys
		{
			/// <summary>
			/// Уникальный идентификатор класса Тип выделения даты (e398263b-8f28-440b-8565-c8bcb450c1f7).
			/// </summary>
			public static readonly Guid HighlightedDateType = new Guid("e398263b-8f28-440b-8565-c8bcb450c1f7");
			/// <summary>
			/// Уникальный идентификатор класса Тип выделения интервала даты (50f904f7-ba65-4fa3-97cd-38393401ed42).
			/// </summary>
			public static readonly Guid IntervalHighlightedDateType = new Guid("50f904f7-ba65-4fa3-97cd-38393401ed42");
			/// <summary>
			/// Уникальный идентификатор класса Тип выделения составной даты (be51b0fe-1933-47fa-82c1-43b6517ec005).
			/// </summary>
			public static readonly Guid CompositeHighlightedDateType = new Guid("be51b0fe-1933-47fa-82c1-43b6517ec005");
			/// <summary>
			/// Уникальный идентификатор класса Тип выделения одиночной даты (e9f8c5b3-9727-47df-9ea4-6e0941d0c7d0).
			/// </summary>
			public static readonly Guid SingleHighlightedDateType = new Guid("e9f8c5b3-9727-47df-9ea4-6e0941d0c7d0");
		}

		/// <summary>
		/// Создает экземпляр класса-наследника от ClassObject.
		/// </summary>
		/// <param name="classGuid">Идентификатор класса.</param>
		/// <returns>Экземпляр класса-наследника от ClassObject.</returns>
		protected override HighlightedDateTypesType CreateClassObject(Guid classGuid)
		{
			// Every class in the tree is wrapped in the same type whatever its Guid, and the kind
			// is determined later by inheritance.
			return new HighlightedDateTypesType(this);
		}
	}
}
