using System;

namespace SelroLia.DOCs.Common
{
	public static partial class StringsHelper
	{
		/// <summary>
		/// True when the text is one e-mail address ("name@host"), with no display name or other
		/// text around it.
		/// </summary>
		public static bool IsEMailString(this string text)
		{
			if (string.IsNullOrWhiteSpace(text))
				return false;

			try
			{
				var address = new System.Net.Mail.MailAddress(text.Trim());
				return address.Address == text.Trim() && string.IsNullOrEmpty(address.DisplayName);
			}
			catch (FormatException)
			{
				return false;
			}
		}
	}
}
