namespace SelroLia.DOCs.DatabaseObjects.Cache
{
	/// <summary>
	/// Value of the permission column of an access group's command row: zero forbids the command,
	/// non-zero allows it.
	/// </summary>
	internal enum AccessGroupPermission
	{
		Denied = 0,
		Allowed = 1
	}
}
