/*
 * Bit tests on access-rights modes, written once for a raw int and once for AccessRightsMode. In
 * the int overloads bit 1 is the access flag, 2 the A-to-B link flag, 4 the B-to-A link flag and 8
 * the with-parents flag. The enum overloads run the same tests on the named members, masking with
 * BiDirectional where the int form uses 0b0110.
 */
namespace SelroLia.DOCs.Common
{
	public static class AccessRightsHelper
	{
		public static bool CheckAccess(int mode)
		{
			return (mode & 0b0001) == 0b0001;
		}

		public static bool CheckFromAtoB(int mode)
		{
			return (mode & 0b0010) == 0b0010;
		}

		public static bool CheckFromBtoA(int mode)
		{
			return (mode & 0b0100) == 0b0100;
		}

		public static bool CheckBiDirectional(int mode)
		{
			// Needs both link bits. A lone 0b0010 is one-way, so it gives false here but true in
			// CheckAnyLinkedAccess.
			return (mode & 0b0110) == 0b0110;
		}

		public static bool CheckAnyLinkedAccess(int mode)
		{
			return (mode & 0b0110) != 0;
		}

		public static int GetAnyLinkedAccess(int mode)
		{
			return mode & 0b0110;
		}

		/// <summary>
		/// Exchanges the two link bits and drops every other bit. For 0b0011 the masked value is
		/// 0b0010, and the shifts give 0b0001 and 0b0100. Their OR, 0b0101, masked again is 0b0100,
		/// so A-to-B becomes B-to-A and the access bit is lost. 0b0110 maps to itself.
		/// </summary>
		public static int SwapAnyLinkedAccess(int mode)
		{
			var value = (mode & 0b0110);
			value = (value >> 0b1) | (value << 0b1);
			return value & 0b0110;
		}

		public static bool CheckWithParents(int mode)
		{
			return (mode & 0b1000) == 0b1000;
		}

		/// <summary>
		/// Ignores the with-parents bit, so 0b1000 gives false and 0b1001 gives true.
		/// </summary>
		public static bool CheckAnyAccess(int mode)
		{
			return (mode & 0b0111) != 0;
		}

		public static int RemoveAnyLinkedAccess(int mode)
		{
			// Clears only the two link bits and keeps the rest, so 0b1111 gives 0b1001.
			return mode & ~0b0110;
		}

		public static bool CheckAccess(AccessRightsMode mode)
		{
			return (mode & AccessRightsMode.AccessEnabled) == AccessRightsMode.AccessEnabled;
		}

		public static bool CheckFromAtoB(AccessRightsMode mode)
		{
			return (mode & AccessRightsMode.FromAtoB) == AccessRightsMode.FromAtoB;
		}

		public static bool CheckFromBtoA(AccessRightsMode mode)
		{
			return (mode & AccessRightsMode.FromBtoA) == AccessRightsMode.FromBtoA;
		}

		public static bool CheckBiDirectional(AccessRightsMode mode)
		{
			return (mode & AccessRightsMode.BiDirectional) == AccessRightsMode.BiDirectional;
		}

		public static bool CheckAnyLinkedAccess(AccessRightsMode mode)
		{
			return (int)(mode & AccessRightsMode.BiDirectional) != 0;
		}

		public static AccessRightsMode GetAnyLinkedAccess(AccessRightsMode mode)
		{
			return mode & AccessRightsMode.BiDirectional;
		}

		public static AccessRightsMode SwapAnyLinkedAccess(AccessRightsMode mode)
		{
			int value = (int)(mode & AccessRightsMode.BiDirectional);
			value = (value >> 0b1) | (value << 0b1);
			return (AccessRightsMode)value & AccessRightsMode.BiDirectional;
		}

		public static bool CheckWithParents(AccessRightsMode mode)
		{
			return (mode & AccessRightsMode.WithParents) == AccessRightsMode.WithParents;
		}

		public static bool CheckAnyAccess(AccessRightsMode mode)
		{
			return (mode & (AccessRightsMode.AccessEnabled | AccessRightsMode.FromAtoB | AccessRightsMode.FromBtoA)) != 0;
		}
	}
}
