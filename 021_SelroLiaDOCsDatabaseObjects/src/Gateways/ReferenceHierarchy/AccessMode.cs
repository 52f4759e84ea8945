namespace SelroLia.DOCs.DatabaseObjects.Gateways.ReferenceHierarchy
{
	/// <summary>
	/// Values of the <c>Access</c> column of a desktop reference's records: how the current
	/// client view may use the record. Only records with <see cref="FullAccess"/> count as
	/// existing for the links written from the desktop.
	/// </summary>
	internal enum AccessMode
	{
		/// <summary>
		/// The record is available with full rights.
		/// </summary>
		FullAccess = 1
	}
}
