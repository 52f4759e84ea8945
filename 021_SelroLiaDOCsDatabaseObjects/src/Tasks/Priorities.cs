namespace SelroLia.DOCs.DatabaseObjects.Tasks
{
	/// <summary>
	/// Весовые категории задач сервера (значения <see cref="ServerTaskParams.Rating"/>):
	/// задача с бо́льшим весом ставится в очередь раньше.
	/// </summary>
	public static class Priorities
	{
		/// <summary>
		/// Обычный вес задачи (вес по умолчанию).
		/// </summary>
		public const int Normal = 1;

		/// <summary>
		/// Вес выше обычного.
		/// </summary>
		public const int MoreThanNormal = 10;
	}
}
