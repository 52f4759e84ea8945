namespace SelroLia.DOCs.Model.Mail
{
	/// <summary>
	/// Класс, описывающий права доступа к почтовым письмам
	/// </summary>
	public enum MailMessagesAccess
	{
		/// <summary>
		/// Только чтение
		/// </summary>
		Read,

		/// <summary>
		/// Чтение и ответ
		/// </summary>
		ReadReply,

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
