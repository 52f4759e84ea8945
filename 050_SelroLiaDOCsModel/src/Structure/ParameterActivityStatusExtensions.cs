/*
 * Returns a display string from Texts for each of the three ParameterActivityStatus values handled
 * here. Any other value throws NotSupportedException whose message is the value's EnumToString
 * text.
 */
using System;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Structure
{
	public static class ParameterActivityStatusExtensions
	{
		public static string GetActivityStatusName(this ParameterActivityStatus status)
		{
			switch (status)
			{
				case ParameterActivityStatus.AccessDenied:
					return Texts.ParameterEditTypeChangeFromUIAllowed;

				case ParameterActivityStatus.AdministrateOnly:
					return Texts.ParameterEditTypeChangeFromGridAllowed;

				case ParameterActivityStatus.Normal:
					return Texts.ParameterEditTypeChangeFromUIDenied;

				default:
					throw new NotSupportedException(status.EnumToString());
			}
		}
	}
}
