/*
 * Maps each CommandDisplayMode value to its display text from the Texts resources; any value
 * outside the three handled members raises NotSupportedException carrying the enum's string form.
 */
using System;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Configuration
{
	public static class CommandDisplayModeExtensions
	{
		public static string GetName( this CommandDisplayMode mode )
		{
			return mode switch
			{
				CommandDisplayMode.IconCaption	=> Texts.UserEventIconCaptionDisplayMode,
				CommandDisplayMode.Icon			=> Texts.UserEventIconDisplayMode,
				CommandDisplayMode.Caption		=> Texts.UserEventCaptionDisplayMode,
				_								=> throw new NotSupportedException( mode.EnumToString() ),
			};
		}
	}
}
