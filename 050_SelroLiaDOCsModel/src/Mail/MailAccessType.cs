namespace SelroLia.DOCs.Model.Mail
{
	/// <summary>
	/// Messages = 0 is the default; Tasks follows as 1.
	/// </summary>
	public enum MailAccessType
	{
		/// <summary>
		/// Работа с почтой
		/// </summary>
		Messages = 0,

		/// <summary>
		/// Работа с задачами
		/// </summary>
		Tasks
	}
}
