namespace SelroLia.DOCs.References.Styles
{
	/// <summary>
	/// Zero is None, and Special at 100 sits far apart from the ordinary conditions 1 to 8.
	/// </summary>
	internal enum AdditionalCondition
	{
		None = 00,             // Не выполнятеся
		NotStarted = 01,       // Не начинался
		WaitForStart = 02,     // Ожидает начала
		Running = 03,          // Выполняется
		RunningWithDelay = 04, // Выполняется с просрочкой 
		Completed = 05,		   // Выполнен
		CompletedWithDateDelay = 06, // Выполнен с просрочкой по дате 
		CompletedWithDurationDelay = 07, // Выполнен с просрочкой по продолжительности
		CriticalPath = 08,		// Критический путь
		Special = 100
	}
}
