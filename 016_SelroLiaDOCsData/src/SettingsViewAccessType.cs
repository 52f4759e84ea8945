namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Server-side twin of the client SettingsViewAccessType (same numbers). The database query names
	/// "everyone but the listed users" AllAccessed and "only the listed users" SelectedAccess.
	/// </summary>
	public enum SettingsViewAccessType
	{
		DeniedForUsers = 0,
		AllAccessed = DeniedForUsers,
		AllowedOnlyForUsers = 1,
		SelectedAccess = AllowedOnlyForUsers
	}
}
