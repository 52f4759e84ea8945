namespace SelroLia.DOCs.Model.Configuration.ControlSettings
{
	/// <summary>
	/// Тип маски
	/// </summary>
	public enum MaskType
	{
		/// <summary>
		/// Нет
		/// </summary>
		None = 0,

		/// <summary>
		/// Числовая
		/// </summary>
		Numeric = 1,

		/// <summary>
		/// Дата и вермя
		/// </summary>
		DateTime = 2,

		/// <summary>
		/// Простая
		/// </summary>
		Simple = 3,

		/// <summary>
		/// Продолжительность
		/// </summary>
		TimeSpan = 4,

		/// <summary>
		/// Регулярное выражение
		/// </summary>
		RegEx = 5
	}
}
