using System;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.References.ProjectManagement;

namespace SelroLia.DOCs.References.HighlightedDateTypes
{
	/// <summary>
	/// Предоставляет методы работы с типом выделения даты.
	/// </summary>
	public class HighlightedDateType : SpecialReferenceObject<HighlightedDateTypesReference>
	{

		#region Methods

		/// <summary>
		/// Создает параметризованный тип выделения дат.
		/// </summary>
		/// <param name="reference">Справочник выделения дат.</param>
		/// <param name="parent">Параметризованный тип выделения, в которое включается создаваемое выделение.</param>
		/// <param name="projectElement">Расчетный объект.</param>
		/// <param name="cancellationToken">Маркер отмены.</param>
		/// <returns>Задача на создание параметризованного типа выделения дат.</returns>
		public async Task<HighlightedDates.HighlightedDate> CreateHighlightedDateAsync(HighlightedDates.HighlightedDatesReference reference, HighlightedDates.HighlightedDate parent, ProjectElement projectElement, CancellationToken cancellationToken)
		{
			// The composite case must come before the others so the most specific type is matched.
			// Interval and single dates are created with their optional arguments set to null.
			switch (this)
			{
				case CompositeHighlightedDateType compositeHighlightedDateType:
					return await compositeHighlightedDateType.CreateHighlightedDateInternalAsync(reference, parent, projectElement, cancellationToken).ConfigureAwait(false);
				case IntervalHighlightedDateType intervalHighlightedDateType:
					return await intervalHighlightedDateType.CreateHighlightedDateInternalAsync(reference, parent, null, null, projectElement, cancellationToken).ConfigureAwait(false);
				case SingleHighlightedDateType singleHighlightedDateType:
					return await singleHighlightedDateType.CreateHighlightedDateInternalAsync(reference, parent, null, projectElement, cancellationToken).ConfigureAwait(false);
				default:
					// A plain HighlightedDateType, which the reference factory creates for
					// unrecognised classes, cannot produce a date.
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Метод, вызываемый при применении изменений.
		/// </summary>
		/// <param name="endChanges">Значение, определяющее, будут ли завершены изменения объекта.</param>
		protected override bool OnApplyingChanges(bool endChanges)
		{
			// Validation runs both when changes are applied and before saving. A subclass throwing
			// from Validate blocks both.
			Validate();
			return base.OnApplyingChanges(endChanges);
		}

		/// <summary>
		/// Метод, вызываемый перед сохранением объекта справочника в базу данных.
		/// </summary>
		protected override bool OnSaving()
		{
			Validate();
			return base.OnSaving();
		}

		/// <summary>
		/// Выполняет проверку.
		/// </summary>
		protected virtual void Validate()
		{
			// Пустая реализация.
		}

		#endregion

		#region Constructors

		internal HighlightedDateType(HighlightedDateTypesReference reference)
			: base(reference)
		{
			// Пустой конструктор.
		}

		#endregion

		#region Properties

		/// <summary>
		/// Получает класс типа выделения дат.
		/// </summary>
		public HighlightedDateTypesType Class
		{
			get { return (HighlightedDateTypesType)base.Class; }
		}

		/// <summary>
		/// Получает наименование типа выделения даты.
		/// </summary>
		public StringParameter Name
		{
			get { return (StringParameter)this[FieldKeys.Name]; }
		}

		/// <summary>
		/// Получает значение, определяющее, доступен ли тип выделения дат в редакторе технологических проектов.
		/// </summary>
		public BooleanParameter AvailableInProjectEditor
		{
			get { return (BooleanParameter)this[FieldKeys.AvailableInProjectEditor]; }
		}

		#endregion

		/// <summary>
		/// Предоставляет список ключей полей объекта.
		/// </summary>
		public class FieldKeys
		{

			/// <summary>
			/// Уникальный идентификатор параметра Обозначение (Name).
			/// </summary>
			public static readonly Guid Name = new Guid("467af2d7-c1bb-4512-bbc8-49c382ff0a92");

			/// <summary>
			/// Уникальный идентификатор параметра Доступно в редакторе технологических проектов (AvailableInProjectEditor).
			/// </summary>
			public static readonly Guid AvailableInProjectEditor = new Guid("a484860f-56a0-48fe-b448-6b5bad3400e5");

			/// <summary>
			/// Уникальный идентификатор параметра Источник данных (DataSource).
			/// </summary>
			public static readonly Guid DataSource = new Guid("91f80db1-cc42-494d-939e-e08ce112d514");

			/// <summary>
			/// Уникальный идентификатор параметра Путь для выделения (UniversalPath).
			/// </summary>
			public static readonly Guid UniversalPath = new Guid("f07c469a-a130-4dfe-a59a-39bfc6f3e9bc");

		}

		/// <summary>
		/// Предоставляет список ключей связей для операций работы с объектами.
		/// </summary>
		public class RelationKeys
		{

			/// <summary>
			/// Уникальный идентификатор связи Тип выделения "с" (EndType).
			/// </summary>
			public static readonly Guid EndType = new Guid("630bbd1b-ecf3-4c4c-b7af-dfc80f1fa8f3");

			/// <summary>
			/// Уникальный идентификатор связи Тип выделения "от" (StartType).
			/// </summary>
			public static readonly Guid StartType = new Guid("99496e2f-0ce4-4175-9103-a9a234363df1");

			/// <summary>
			/// Уникальный идентификатор связи Вложенные типы (NestedTypes).
			/// </summary>
			public static readonly Guid NestedTypes = new Guid("18f1b9f9-8b29-4821-8830-5d0ab6f85103");

			/// <summary>
			/// Уникальный идентификатор связи Источник данных (SingleHighlightedDateTypeParameterGroup).
			/// </summary>
			public static readonly Guid SingleHighlightedDateTypeParameterGroup = new Guid("d8369630-fd9e-46e5-8532-bf4b2c02075f");

		}

	}
}
