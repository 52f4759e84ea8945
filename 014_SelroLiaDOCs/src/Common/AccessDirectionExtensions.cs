/*
 * Gives the display name from Resources for each of the three AccessDirection members Default,
 * Children and Entity. Any other value throws NotSupportedException carrying EnumToString of the
 * value.
 */
using System;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Resources;

namespace SelroLia.DOCs.Common
{
	public static class AccessDirectionExtensions
	{
		public static string GetName(this AccessDirection type)
		{
			switch (type)
			{
				case AccessDirection.Default:
					return Resources.Resources.AccessDirectionDefault;
				case AccessDirection.Children:
					return Resources.Resources.AccessDirectionChildren;
				case AccessDirection.Entity:
					return Resources.Resources.AccessDirectionEntity;
				default:
					throw new NotSupportedException(type.EnumToString());
			}
		}
	}
}
