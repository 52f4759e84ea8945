/*
 * Gives the localized display name of each `DialogPageClient` value: default, desktop and client.
 * Any other value throws `NotSupportedException` naming the value.
 */
using System;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Dialogs;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Configuration.Dialogs
{
	public static class DialogPageClientExtensions
	{
		public static string GetClientName(this DialogPageClient client)
		{
			return client switch
			{
				DialogPageClient.Default => Texts.DialogPageClientDefault,
				DialogPageClient.SelroLiaDOCs => Texts.DialogPageClientSelroLiaDOCs,
				DialogPageClient.SelroLiaDOCsClient => Texts.DialogPageClientSelroLiaDOCsClient,
				_ => throw new NotSupportedException(AdvancedEnumsExtensions.EnumToString(client)),
			};
		}
	}
}
