namespace SelroLia.Model.Technology.Macros.ObjectModel
{
	using System;

	using DOCs.Model.Macros.ObjectModel;
	using DOCs.Model.Macros.ObjectModel.Types;
	using Model.Technology.References.ParametersProvider;
	using SelroLia.DOCs.Model.Macros;

	/// <summary>
	/// Класс содержит свойства объекта макросов описывающего исполнителя
	/// </summary>
	public abstract class TechnologicalWorkerAccessor : TechnologicalObjectAccessor<ITechnologicalWorkerParametersProvider>
	{
		/// <summary>
		/// Конструктор создания своего элемента модели из макросов
		/// </summary>
		/// <param name="source">Источник, от которого создан данный объект модели</param>
		protected TechnologicalWorkerAccessor(ObjectAccessor source) : base(source)
		{
		}

		/// <summary>
		/// Конструктор создания элемента модели из макросов
		/// </summary>
		/// <param name="object">Перечень параметров необходимый для работы с технологическими данными</param>
		/// <param name="context">Контекст макросов</param>
		protected TechnologicalWorkerAccessor(ITechnologicalWorkerParametersProvider @object, MacroContext context) : base(@object, context)
		{
		}


		#region Свойства для доступа к полям шаблонов и т.п.
		
		/// <summary>
		/// Коэффициент штучного времени
		/// </summary>
		[Info(Language.RU, "Коэффициент штучного времени")]
		public Object Кшт { get { return this.ParametersProvider.PieceTimeRatio; } set { this.OnChanging(); this.ParametersProvider.PieceTimeRatio = (dynamic) value; } } 
		
		/// <summary>
		/// Подготовительно-заключительное время
		/// </summary>
		[Info(Language.RU, "Подготовительно-заключительное время")]
		public Object Тпз { get { return this.ParametersProvider.PrepTime; } set { this.OnChanging(); this.ParametersProvider.PrepTime = (dynamic) value; } } 
		
		/// <summary>
		/// Степень механизации
		/// </summary>
		[Info(Language.RU, "Степень механизации")]
		public Object СМ { get { return this.ParametersProvider.Mechanization; } set { this.OnChanging(); this.ParametersProvider.Mechanization = (dynamic) value; } } 
		
		/// <summary>
		/// Штучное время исполнителя
		/// </summary>
		[Info(Language.RU, "Штучное время")]
		public Object Тшт { get { return this.ParametersProvider.PieceTime; } set { this.OnChanging(); this.ParametersProvider.PieceTime = (dynamic) value; } } 
						
		/// <summary>
		/// Единицы нормирования
		/// </summary>
		[Info(Language.RU, "Единицы нормирования")]
		public Object ЕН { get { return this.ParametersProvider.UnitRationing; } set { this.OnChanging(); this.ParametersProvider.UnitRationing = (dynamic) value; } } 
		
		/// <summary>
		/// Количество рабочих
		/// </summary>
		[Info(Language.RU, "Количество рабочих")]
		public Object КолРабочих { get { return this.ParametersProvider.NumberOfWorkers; } set { this.OnChanging(); this.ParametersProvider.NumberOfWorkers = (dynamic) value; } } 
		
		/// <summary>
		/// Разряд рабочего
		/// </summary>
		[Info(Language.RU)]
		public Object Разряд { get { return this.ParametersProvider.CategoryOfWorker; } set { this.OnChanging(); this.ParametersProvider.CategoryOfWorker = (dynamic) value; } } 
				
		/// <summary>
		/// Условия труда для рабочего
		/// </summary>
		[Info(Language.RU, "Условия труда")]
		public Object УсловияТруда { get { return this.ParametersProvider.LabourConditions; } set { this.OnChanging(); this.ParametersProvider.LabourConditions = (dynamic) value; } }
		#endregion
	}
}
