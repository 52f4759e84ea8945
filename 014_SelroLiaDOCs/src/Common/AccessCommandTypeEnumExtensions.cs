/*
 * Turns an AccessCommandType into its display name taken from Resources. All has its own name
 * here, unlike in GetCommands. Any value outside the five handled members throws
 * NotSupportedException carrying EnumToString of the value.
 */
using System;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Resources;

namespace SelroLia.DOCs.Common
{
	public static class AccessCommandTypeEnumExtensions
	{
		public static string GetName(this AccessCommandType type)
		{
			switch (type)
			{
				case AccessCommandType.All:
					return Resources.Resources.AccessCommandTypeAll;

				case AccessCommandType.Reference:
					return Resources.Resources.AccessCommandTypeReference;

				case AccessCommandType.Object:
					return Resources.Resources.AccessCommandTypeObject;

				case AccessCommandType.System:
					return Resources.Resources.AccessCommandTypeSystem;

				case AccessCommandType.Link:
					return Resources.Resources.AccessCommandTypeLink;

				default:
					throw new NotSupportedException(type.EnumToString());
			}
		}
	}
}
