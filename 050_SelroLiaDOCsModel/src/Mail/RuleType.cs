namespace SelroLia.DOCs.Model.Mail
{
	/// <summary>
	/// Values are set explicitly as 0 and 1.
	/// </summary>
	public enum RuleType
	{
		/// <summary>
		/// Редирект
		/// </summary>
		Redirect = 0,

		/// <summary>
		/// Сортировка в папку
		/// </summary>
		Sort = 1
	}
}
