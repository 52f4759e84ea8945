namespace SelroLia.DOCs.Model.Mail
{
	/// <summary>
	/// Класс, описывающий права доступа к почтовым задачам на DK
	/// </summary>
	public enum MailTasksAccess
	{
		/// <summary>
		/// Только чтение
		/// </summary>
		Read,

		/// <summary>
		/// Чтение и выполнение
		/// </summary>
		ReadExecute,

		/// <summary>
		/// Полный доступ
		/// </summary>
		All,

		/// <summary>
		/// Запрет
		/// </summary>
		Forbidden
	}
}
