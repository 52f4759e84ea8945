/*
 * Turns a `DialogPageType` (user, system or external) into its localized display name. Values
 * outside these three throw `NotSupportedException` naming the value.
 */
using System;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Dialogs;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Configuration.Dialogs
{
	public static class DialogPageTypeExtensions
	{
		public static string GetPageName(this DialogPageType type)
		{
			return type switch
			{
				DialogPageType.User => Texts.DialogPageTypeUser,
				DialogPageType.System => Texts.DialogPageTypeSystem,
				DialogPageType.External => Texts.DialogPageTypeExternal,
				_ => throw new NotSupportedException(AdvancedEnumsExtensions.EnumToString(type))
			};
		}
	}
}
