namespace SelroLia.DOCs.Model.Mail
{
	/// <summary>
	/// Тип действия при выполнении задачи
	/// </summary>
	public enum MailTaskAcceptType : short
	{
		/// <summary>
		/// Выполняют все исполнители
		/// </summary>
		AllExecutors = 0,

		/// <summary>
		/// Выполняет первый исполнитель
		/// </summary>
		FirstExecutor = 1,

		/// <summary>
		/// Однопользовательская
		/// </summary>
		Auto = 2
	}
}
