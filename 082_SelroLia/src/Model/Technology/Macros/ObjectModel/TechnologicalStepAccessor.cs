namespace SelroLia.Model.Technology.Macros.ObjectModel
{
	using System;

	using DOCs.Model.Macros.ObjectModel;
	using DOCs.Model.Macros.ObjectModel.Types;
	using DOCs.Model.References;
	using DOCs.Model.Search;
	using Model.Technology.References.ParametersProvider;
	using SelroLia.DOCs.Model.Macros;

	/// <summary>
	/// Класс содержит свойства объекта макросов описывающего переход
	/// </summary>
	public abstract class TechnologicalStepAccessor : TechnologicalObjectAccessor<ITechnologicalStepParametersProvider>
	{
		/// <summary>
		/// Конструктор создания элемента модели из макросов
		/// </summary>
		/// <param name="source">Источник, от которого создан данный объект модели</param>
		protected TechnologicalStepAccessor(ObjectAccessor source) : base(source)
		{
		}

		/// <summary>
		/// Конструктор создания элемента модели из макросов
		/// </summary>
		/// <param name="object">Перечень параметров необходимый для работы с технологическими данными</param>
		/// <param name="context">Контекст макросов</param>
		protected TechnologicalStepAccessor(ITechnologicalStepParametersProvider @object, MacroContext context) : base(@object, context)
		{
		}

		/// <summary>
		/// Создает среду преподготовки для работы с параметрами
		/// </summary>
		/// <param name="prototype">Макрообъект параметра-прототипа.</param>
		/// <returns>Объект среды преподготовки параметра технологии.</returns>
		protected ITechnologicalParameterParametersProvider CreateParameter(TechnologicalParameterAccessor prototype = null)
		{
			// The null-conditional access lets the default prototype of null pass through as a
			// null provider instead of throwing, so a parameter can be created with or without a
			// prototype from the same call.
			return this.ParametersProvider.CreateParameter(prototype?.ParametersProvider);
		}

		/// <summary>
		/// Создает среду преподготовки для работы с режимом обработки
		/// </summary>
		/// <param name="parameterName">Имя параметра.</param>
		/// <returns>Объект среды преподготовки режима обработки.</returns>
		protected IProcessingModeParametersProvider CreateProcessingMode(String parameterName)
		{
			// The parameter name is handed on unchanged; the step's provider decides which
			// processing mode it names and creates it.
			return this.ParametersProvider.CreateProcessingMode(parameterName);
		}
		
		/// <summary>
		/// Создает среду преподготовки для работы с оборудованием
		/// </summary>
		/// <param name="searchFilter">Фильтр для поиска оборудования</param>
		/// <returns>Объект среды преподготовки оборудования.</returns>
		protected ITechnologicalEquipmentParametersProvider CreateEquipment(String searchFilter)
		{
			// The filter stays a string here for macro authors. The call binds to the String
			// overload of CreateEquipment, and the provider owns how that text is parsed into a
			// search.
			return ParametersProvider.CreateEquipment(searchFilter);
		}
		
		/// <summary>
		/// Создает среду преподготовки для работы с оборудованием
		/// </summary>
		internal ITechnologicalEquipmentParametersProvider CreateEquipmentObject(Filter searchFilter)
		{
			// The same provider method is reached with a ready Filter object, so internal callers
			// that already built the search skip the string form; this overload is internal and
			// not visible to macros.
			return ParametersProvider.CreateEquipment(searchFilter);
		}

		/// <summary>
		/// Создает среду преподготовки для работы с оборудованием
		/// </summary>
		internal ITechnologicalEquipmentParametersProvider CreateEquipmentObject(ObjectAccessor stoEquipment)
		{
			// The explicit conversion to ReferenceObject selects the ReferenceObject overload of
			// CreateEquipment, since the ObjectAccessor itself is not passed to the provider;
			// macro code reaches equipment here by an existing reference object rather than by a
			// search.
			return ParametersProvider.CreateEquipment((ReferenceObject) stoEquipment);
		}
		
		
		#region Свойства для доступа к полям шаблонов и т.п.
		
		/// <summary>
		/// Номер перехода.
		/// </summary>
		[Info(Language.RU)]
		public Object Номер { get { return this.ParametersProvider.Order; } set { this.OnChanging(); this.ParametersProvider.Order = (dynamic) value; } } 
		
		/// <summary>
		/// Текст перехода.
		/// </summary>
		[Info(Language.RU)]
		public Object Текст { get { return this.ParametersProvider.Text; } set { } } 


		/// <summary>
		/// Шаблон для технологического перехода.
		/// </summary>
		[Info(Language.RU, "Шаблон текст")]
		public Object ШаблонТекст { get { return this.ParametersProvider.TextTemplate; } set { this.OnChanging(); this.ParametersProvider.TextTemplate = (dynamic) value; } } 

		/// <summary>
		/// Основное время.
		/// </summary>
		[Info(Language.RU, "Основное время")]
		public Object То { get { return this.ParametersProvider.BaseTime; } set { this.OnChanging(); this.ParametersProvider.BaseTime = (dynamic) value; } } 

		/// <summary>
		/// Вспомогательное время.
		/// </summary>
		[Info(Language.RU, "Вспомогательное время")]
		public Object Тв { get { return this.ParametersProvider.AdditionalTime; } set { this.OnChanging(); this.ParametersProvider.AdditionalTime = (dynamic) value; } } 
		
		/// <summary>
		/// Индекс.
		/// </summary>
		public Object Индекс { get { return this.ParametersProvider.Index; } set { this.OnChanging(); this.ParametersProvider.Index = (dynamic) value; } } 
		
		/// <summary>
		/// Модификация.
		/// </summary>
		[Info(Language.RU)]
		public Object Вариант { get { return this.ParametersProvider.Version; } set { this.OnChanging(); this.ParametersProvider.Version = (dynamic) value; } }  
		#endregion
	}
}
