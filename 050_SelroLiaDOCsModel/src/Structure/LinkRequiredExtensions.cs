/*
 * Maps each of the four LinkRequired values to its localized display text from Texts. Any other
 * value, such as an unlisted number cast to the enum, throws NotSupportedException whose message
 * is the value's EnumToString text.
 */
using System;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Structure
{
	public static class LinkRequiredExtensions
	{
		public static string GetName(this LinkRequired requirement)
		{
			switch (requirement)
			{
				case LinkRequired.NotRequired:
					return Texts.LinkRequiredNotRequired;

				case LinkRequired.MasterOnly:
					return Texts.LinkRequiredMasterOnly;

				case LinkRequired.SlaveOnly:
					return Texts.LinkRequiredSlaveOnly;

				case LinkRequired.Anywhere:
					return Texts.LinkRequiredAnywhere;

				default:
					throw new NotSupportedException(requirement.EnumToString());
			}
		}
	}
}
