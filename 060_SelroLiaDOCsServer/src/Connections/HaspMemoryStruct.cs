/*
 * Groups classic, license and main memory images of a key with two ushort license tables as plain
 * fields.
 */
namespace SelroLia.DOCs.Server.Connections
{
	#region Class HaspMemoryStruct

	sealed class HaspMemoryStruct
	{
		#region Fields

		internal HaspClassicMemory classic;
		internal HaspLicenseMemory license;
		internal ushort[] LicenseTable;
		internal ushort[] DynamicLicenses;

		internal HaspMainMemory main;

		#endregion
	}

	#endregion
}
