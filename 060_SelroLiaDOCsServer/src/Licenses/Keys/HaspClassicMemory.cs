/*
 * Fixed 48-byte image of key memory for marshalling; sequential layout with Pack = 1 leaves no
 * padding, so each field's offset is the sum of the sizes before it.
 */
using System.Runtime.InteropServices;

namespace SelroLia.DOCs.Server.Licenses.Keys
{
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
	struct HaspClassicMemory
	{
		internal uint Country;
		internal ushort DemoCount;
		internal byte T_lt;
		internal byte T_flex;
		internal byte T_3d;
		internal byte Version;
		internal byte T_runtime;
		internal byte T_docs;
		internal byte T_cam2d;
		internal byte T_cam3d;
		internal ushort OsVersion;
		internal byte T_rask;
		internal byte T_se;
		internal byte T_lform;
		internal byte T_st;
		internal byte T_an;
		internal byte T_spr;
		/// <summary>
		/// CheckSum0 lands at offset 22: 4 for Country, 2 for DemoCount, 8 single bytes, 2 for
		/// OsVersion, then 6 more single bytes.
		/// </summary>
		internal ushort CheckSum0;
		internal ushort CheckSum1;
		internal ushort CheckSum2;
		internal ushort CheckSum3;
		internal ushort LicenseTableOffset;
		internal ushort LicenseTableSize;
		internal ushort ExtendedMemoryOffset;
		internal ushort ExtendedMemorySize;
		internal ushort Reserved;
		internal byte T_geo;
		internal byte T_cae;
		internal ushort SupportEnd;
		/// <summary>
		/// HaspID occupies bytes 44 to 47; resizing any earlier field shifts it.
		/// </summary>
		internal uint HaspID;
	};
}
