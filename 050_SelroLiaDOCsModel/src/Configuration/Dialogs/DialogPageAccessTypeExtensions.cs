/*
 * Maps each `DialogPageAccessType` value to its localized display text. Any value without a text
 * throws `NotSupportedException` naming the value.
 */
using System;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Dialogs;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Configuration.Dialogs
{
	public static class DialogPageAccessTypeExtensions
	{
		public static string GetAccessTypeName(this DialogPageAccessType type)
		{
			return type switch
			{
				DialogPageAccessType.DeniedForPageUsers => Texts.DialogPageAccessTypeDeniedForPageUsers,
				DialogPageAccessType.AllowedOnlyForPageUsers => Texts.DialogPageAccessTypeAllowedOnlyForPageUsers,
				_ => throw new NotSupportedException(AdvancedEnumsExtensions.EnumToString(type)),
			};
		}
	}
}
