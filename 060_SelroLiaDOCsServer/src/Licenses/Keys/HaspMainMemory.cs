using System;
using System.Runtime.InteropServices;

namespace SelroLia.DOCs.Server.Licenses.Keys
{
	/// <summary>
	/// Packed to match the key memory exactly. Obsolete fields must stay in place, because removing
	/// one would shift SupportEnd14 and everything after it.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
	struct HaspMainMemory
	{
		internal uint CheckSumHL0;
		internal uint CheckSumHL2;
		internal uint CheckSumHL3;
		internal uint CheckSumHL4;
		[Obsolete]
        internal ushort SupportEnd9;
        /// <summary>
        /// Flags holds the HaspMainMemoryFlags bits; several may be set at once.
        /// </summary>
        internal ushort Flags;
		[Obsolete]
		internal ushort SupportEnd10;
		[Obsolete]
		internal ushort OperationTestingEnd10;
        [Obsolete]
        internal ushort SupportEnd11;
		[Obsolete]
		internal ushort OperationTestingEnd11;
        [Obsolete]
        internal ushort SupportEnd12;
		[Obsolete]
		internal ushort OperationTestingEnd12;
		internal ushort SupportEnd14;
		internal ushort OperationTestingEnd14;
    };

	/// <summary>
	/// Bit values tested against HaspMainMemory.Flags; each is a distinct power of two, so a new
	/// flag needs the next free bit, 0x40.
	/// </summary>
	static class HaspMainMemoryFlags
	{
		//Для тестовой работы необходимо выполнить дополнительную обработку.
		[Obsolete]
		internal const ushort fOperationTesting = 1;
		[Obsolete]
		internal const ushort fDealer = 2; //Режим включен для данного изделия.
		[Obsolete]
		internal const ushort fOperationTesting10 = 4; //Для тестовой работы необходимо выполнить дополнительную обработку.
		[Obsolete]
		internal const ushort fOperationTesting11 = 8; //Для тестовой работы необходимо выполнить дополнительную обработку.
		[Obsolete]
		internal const ushort fOperationTesting12 = 0x10; //Для тестовой работы необходимо выполнить дополнительную обработку.
		/// <summary>
		/// Only this test flag is not marked obsolete.
		/// </summary>
		internal const ushort fOperationTesting14 = 0x20; //Для тестовой работы необходимо выполнить дополнительную обработку.
	};
}
