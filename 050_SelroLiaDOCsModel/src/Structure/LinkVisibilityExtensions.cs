/*
 * Maps the four LinkVisibility values to localized display text from Texts. Any value outside
 * these cases throws NotSupportedException, with the value's EnumToString text as the message.
 */
using System;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Structure
{
	public static class LinkVisibilityExtensions
	{
		public static string GetName(this LinkVisibility visibility)
		{
			switch (visibility)
			{
				case LinkVisibility.Invisible:
					return Texts.LinkVisibilityInvisible;

				case LinkVisibility.MasterOnly:
					return Texts.LinkVisibilityMasterOnly;

				case LinkVisibility.SlaveOnly:
					return Texts.LinkVisibilitySlaveOnly;

				case LinkVisibility.Anywhere:
					return Texts.LinkVisibilityAnywhere;

				default:
					throw new NotSupportedException(visibility.EnumToString());
			}
		}
	}
}
