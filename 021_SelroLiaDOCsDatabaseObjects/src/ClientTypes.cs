namespace SelroLia.DOCs.DatabaseObjects
{
	/// <summary>
	/// The ObjectTypeID system field of the users reference: which rows are users (the other rows
	/// are the groups users belong to).
	/// </summary>
	public enum ClientTypes
	{
		User = 1,
	}
}
