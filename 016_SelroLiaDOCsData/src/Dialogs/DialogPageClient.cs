namespace SelroLia.DOCs.Data.Dialogs
{
	/// <summary>
	/// Server-side twin of the client DialogPageClient; Default is 0.
	/// </summary>
	public enum DialogPageClient
	{
		Default,
		SelroLiaDOCs,
		SelroLiaDOCsClient
	}
}
