/*
 * An exception that only its own assembly can construct, which frames the supplied content under a
 * "Content:" heading with blank lines around it.
 */
using System;

namespace SelroLia.DOCs.WCFExtensions.Extensions
{
	[Serializable]
	public class ReadWCFMessageException : Exception
	{
		internal ReadWCFMessageException(string message, Exception innerException)
			: base(GetMessage(message), innerException)
		{
		}

		private static string GetMessage(string message)
		{
			return $"Content:\r\n\r\n{message}\r\n\r\n";
		}
	}
}
