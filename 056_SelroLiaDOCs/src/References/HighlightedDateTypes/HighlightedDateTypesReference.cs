using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.HighlightedDateTypes
{
	/// <summary>
	/// Справочник Типы выделения дат
	/// </summary>
	public class HighlightedDateTypesReference : SpecialReference<HighlightedDateType>
	{
		/// <summary>
		/// Уникальный идентификатор справочника Типы выделения дат (ace3b82f-60ff-406d-a644-47f432f93560).
		/// </summary>
		public static readonly Guid ReferenceId = new Guid("ace3b82f-60ff-406d-a644-47f432f93560");

		#region Constructors

		/// <summary>
		/// Создает экземпляр класса HighlightedDateTypesReference.
		/// </summary>
		/// <param name="connection">Подключение.</param>
		public HighlightedDateTypesReference(ServerConnection connection)
			: base(connection, ReferenceId)
		{

		}

		private HighlightedDateTypesReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{
			// Пустой конструктор.
		}

		#endregion

		/// <summary>
		/// Получает список типов объектов справочника.
		/// </summary>
		public new HighlightedDateTypesTypes Classes
		{
			get { return (HighlightedDateTypesTypes)base.Classes; }
		}

		/// <summary>
		/// Фабрика для создания справочника Типы выделения дат.
		/// </summary>
		public class  Factory : SpecialReferenceFactory<HighlightedDateTypesReference, HighlightedDateTypesTypes>
		{
			internal Factory() { }

			public override HighlightedDateTypesReference CreateReference(ParameterGroup masterGroup)
			{
				return new HighlightedDateTypesReference(masterGroup);
			}

			public override HighlightedDateTypesTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new HighlightedDateTypesTypes(masterGroup);
			}
		}

		/// <summary>
		/// Создает экземпляр типизированного объекта справочника для входного класса.
		/// </summary>
		/// <param name="classObject">Класс объекта.</param>
		/// <returns>Типизированный объект справочника для входного класса.</returns>
		protected override HighlightedDateType CreateReferenceObjectForClass(ClassObject classObject)
		{
			// Classes from another class tree yield no object.
			HighlightedDateTypesType classObjectInternal = classObject as HighlightedDateTypesType;

			if (classObjectInternal == null)
			{
				return null;
			}

			// Checked in this order. A class inheriting several of the keys gets the first
			// matching type, with single taking precedence over composite and then interval.
			if (classObjectInternal.IsSingleHighlightedDateType)
			    return new SingleHighlightedDateType(this);
			if (classObjectInternal.IsCompositeHighlightedDateType)
			    return new CompositeHighlightedDateType(this);
			if (classObjectInternal.IsIntervalHighlightedDateType)
			    return new IntervalHighlightedDateType(this);
			
			// Classes that inherit none of the three keys get the base type, which cannot create
			// dates.
			return new HighlightedDateType(this);
		}
	}
}
