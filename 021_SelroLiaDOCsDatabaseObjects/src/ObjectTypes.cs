namespace SelroLia.DOCs.DatabaseObjects
{
	/// <summary>
	/// The ObjectType system field of the files reference: which rows are files (the other rows
	/// are folders).
	/// </summary>
	public enum ObjectTypes
	{
		FileObject = 1,
	}
}
