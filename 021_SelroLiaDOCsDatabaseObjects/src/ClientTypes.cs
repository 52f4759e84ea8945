namespace SelroLia.DOCs.DatabaseObjects
{
	/// <summary>
	/// Kind of an entry of the users reference as stored in its ObjectTypeID system field. Users and
	/// the groups they belong to are both client entries: the group hierarchy query walks up from a
	/// user through groups with the same kind.
	/// </summary>
	public enum ClientTypes
	{
		User = 0
	}
}
