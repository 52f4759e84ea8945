namespace SelroLia.DOCs.DatabaseObjects
{
	/// <summary>
	/// The Status system field of a reference row that supports the desktop: 0 while the row is
	/// not checked out, nonzero for the checked-out working copy (RecordsCheckUnique tells desktop
	/// rows apart by Status &lt;&gt; 0).
	/// </summary>
	public enum LockStatus
	{
		NotCheckedOut = 0,
		CheckedOut = 1,
	}
}
