namespace SelroLia.DOCs.Data.Dialogs
{
	/// <summary>
	/// Server-side twin of the client DialogPageType: User is 0 and the default; System is 1, External 2.
	/// </summary>
	public enum DialogPageType
	{
		User,
		System,
		External
	}
}
