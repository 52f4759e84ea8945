/*
 * Builds a display string for an AccessRightsMode by joining, with "; ", the resource names of
 * every set flag, checked in a fixed order from AccessEnabled to Full. Disabled has its own name.
 * Any other value with no matching flag throws.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Resources;

namespace SelroLia.DOCs.Common
{
	public static class AccessRightsModeExtensions
	{
		public static string GetName(this AccessRightsMode mode)
		{
			if (mode == AccessRightsMode.Disabled)
			{
				return Resources.Resources.AccessRightsModeDisabled;
			}

			var names = new List<string>();

			if (mode.HasFlag(AccessRightsMode.AccessEnabled))
			{
				names.Add(Resources.Resources.AccessRightsModeAccessEnabled);
			}

			if (mode.HasFlag(AccessRightsMode.FromAtoB))
			{
				names.Add(Resources.Resources.AccessRightsModeFromAtoB);
			}

			if (mode.HasFlag(AccessRightsMode.FromBtoA))
			{
				names.Add(Resources.Resources.AccessRightsModeFromBtoA);
			}

			// HasFlag reports a member only when all its bits are set in mode. So a member made of
			// several bits adds its name next to the names of any single flags also present; it
			// does not replace them.
			if (mode.HasFlag(AccessRightsMode.BiDirectional))
			{
				names.Add(Resources.Resources.AccessRightsModeBiDirectional);
			}

			if (mode.HasFlag(AccessRightsMode.WithParents))
			{
				names.Add(Resources.Resources.AccessRightsModeWithParents);
			}

			if (mode.HasFlag(AccessRightsMode.Full))
			{
				names.Add(Resources.Resources.AccessRightsModeFull);
			}

			if (names.Count <= 0)
			{
				throw new NotSupportedException(mode.EnumToString());
			}

			return string.Join("; ", names);
		}
	}
}
