using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// The bits of a group's CheckAccess value (an int) that tell how a link passes access rights
	/// between the objects it joins; the same bits as <see cref="Common.AccessRightsMode"/>.
	/// </summary>
	internal static class AccessInheritanceType
	{
		/// <summary>No access checks and no inheritance.</summary>
		public const int Disabled = (int)Common.AccessRightsMode.Disabled;

		/// <summary>Rights pass from the master object (A) to the slave object (B).</summary>
		public const int FromAtoB = (int)Common.AccessRightsMode.FromAtoB;

		/// <summary>Rights pass from the slave object (B) to the master object (A).</summary>
		public const int FromBtoA = (int)Common.AccessRightsMode.FromBtoA;
	}
}
