namespace SelroLia.DOCs.Data.Dialogs
{
	/// <summary>
	/// Server-side twin of the client DialogPageAccessType (same numbers). The database query names
	/// "everyone but the listed users" AllUsers and "only the listed users" SelectedUsers.
	/// </summary>
	public enum DialogPageAccessType
	{
		DeniedForPageUsers = 0,
		AllUsers = DeniedForPageUsers,
		AllowedOnlyForPageUsers = 1,
		SelectedUsers = AllowedOnlyForPageUsers
	}
}
