namespace SelroLia.DOCs.Model.Mail
{
	/// <summary>
	/// Тип папки почты.
	/// </summary>
	public enum MailFolderType
	{
		/// <summary>
		/// Values run from 0 to 4; Outbox is fixed at 7, leaving 5 and 6 unused.
		/// </summary>
		User,
		Inbox,
		SentItems,
		DeletedItems,
		Drafts,
		Outbox = 7
	}
}
