namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// What restoring from the recycle bin does with an object whose copy already exists:
	/// ask (Prompt), restore it under another name (Rename), leave it in the bin (DoNotRestore)
	/// or restore it as a new copy (AlwaysCreateNewCopy).
	/// </summary>
	public enum RestoreDuplicatesMode
	{
		Prompt = 0,
		Rename = 1,
		DoNotRestore = 2,
		AlwaysCreateNewCopy = 3,
		/// <summary>The client's user cancelled the restore; never sent to the server.</summary>
		Cancel = 4
	}
}
