namespace SelroLia.DOCs.Model.Mail
{
	/// <summary>
	/// Режим защищенного соединения необходимого для подключение к почтовому серверу.
	/// </summary>
	public enum SSLMode
	{
		/// <summary>
		/// Нет.
		/// </summary>
		None,

		/// <summary>
		/// Неявный
		/// </summary>
		Implicit,

		/// <summary>
		/// Явный
		/// </summary>
		Explicit
	}
}
