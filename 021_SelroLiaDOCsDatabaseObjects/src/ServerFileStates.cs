namespace SelroLia.DOCs.DatabaseObjects
{
	/// <summary>
	/// The ServerState system field of a file row: Valid while the file's content is stored on the
	/// file server.
	/// </summary>
	public enum ServerFileStates
	{
		Valid = 0,
	}
}
