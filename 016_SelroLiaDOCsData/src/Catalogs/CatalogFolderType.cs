namespace SelroLia.DOCs.Data.Catalogs
{
	/// <summary>
	/// Kind of a catalog folder, stored as a number. Folder is the plain (Simple) folder,
	/// SearchFolder the Search one.
	/// </summary>
	public enum CatalogFolderType
	{
		Simple = 0,
		Folder = Simple,
		Search = 1,
		SearchFolder = Search,
		Group = 2,
		User = 3
	}
}
