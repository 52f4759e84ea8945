using System;

namespace SelroLia.DOCs.DatabaseObjects
{
	/// <summary>
	/// How access rights are applied when objects are read: Enabled adds the access terms to the
	/// query itself, ReadObjects checks the rights of each object read; CheckRights does both.
	/// </summary>
	[Flags]
	public enum AccessRightsMode
	{
		None = 0,
		Enabled = 1,
		ReadObjects = 2,
		CheckRights = Enabled | ReadObjects,
	}
}
