namespace SelroLia.DOCs.Data.Dialogs
{
	/// <summary>
	/// Server-side twin of the client WorkingPageAccessType; same members and order as DialogPageAccessType.
	/// </summary>
	public enum WorkingPageAccessType
	{
		DeniedForPageUsers,
		AllowedOnlyForPageUsers
	}
}
