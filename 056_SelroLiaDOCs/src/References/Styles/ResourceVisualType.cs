namespace SelroLia.DOCs.References.Styles
{
	/// <summary>
	/// Steps of ten, with the 15 and 25 variants placed between their base values; comparison
	/// values start at 70.
	/// </summary>
	public enum ResourceVisualType
	{
		// Значение поумолчанию
		Undefined = 00,
		// Использование ресурсов
		Workload = 10,
		// Использование ресурсов вне интервала задачи 
		WorkloadBeyondProjectElementInterval = 15,
		// Плейсхолдергрузки
		WorkloadPlaceholder = 20,
		// Плейсхолдергрузки вне интервала задачи 
		WorkloadBeyondProjectElementIntervalPlaceholder = 25,
		// Грузки, превышующие фонд рабочего времени ресурса
		WorkloadExceededWorkTimeFund = 30,
		// Грузка до сохранения  
		WorkloadPendingSave = 40,
		// Плановые грузки (при сравнении проекта)
		FromComparedProject = 70,
		// Сравнение: плановые грузки больше фактических
		// ReSharper disable once InconsistentNaming
		GreaterThanComparedProject = 80,
		// Сравнение: фактические грузки больше плановых
		// ReSharper disable once InconsistentNaming
		LesserThanComparedProject = 90,
		// Сравнение: рбность грузков
		DifferenceFromComparedProject = 100,
		// Грузки вне интервала и внутри интервала, средняя грузка, перегрузка, интервалы работ 1-4
		// (умолчания стиля ресурсов, StyleResourcesObject)
		WorkloadBeyondInterval = 110,
		WorkloadInsideInterval = 120,
		WorkloadAverage = 130,
		WorkloadOverload = 140,
		IntervalOfJob1 = 150,
		IntervalOfJob2 = 160,
		IntervalOfJob3 = 170,
		IntervalOfJob4 = 180,
    }
}
