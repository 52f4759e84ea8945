namespace SelroLia.DOCs.Data.Dialogs
{
	/// <summary>
	/// Server-side twin of the client WorkingPageType: Windows is 0 and the default.
	/// </summary>
	public enum PageType
	{
		Windows,
		Web
	}
}
