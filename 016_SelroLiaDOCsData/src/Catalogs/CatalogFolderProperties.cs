using System;

namespace SelroLia.DOCs.Data.Catalogs
{
	/// <summary>
	/// Flags of a catalog folder, stored as a number.
	/// </summary>
	[Flags]
	public enum CatalogFolderProperties
	{
		None = 0,
		ShowObjects = 1,
		CreatedByParameter = 2
	}
}
