/*
 * Returns the localized name of a `DialogType`, Windows or Web. Any other value throws
 * `NotSupportedException` naming the value.
 */
using System;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Dialogs;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Configuration.Dialogs
{
	public static class DialogTypeExtensions
	{
		public static string GetName(this DialogType type)
		{
			return type switch
			{
				DialogType.Windows => Texts.DialogTypeWindows,
				DialogType.Web => Texts.DialogTypeWeb,
				_ => throw new NotSupportedException(AdvancedEnumsExtensions.EnumToString(type)),
			};
		}
	}
}
