using System.IO;
using System.Text;

namespace SelroLia.DOCs.Common
{
	public static partial class StringsHelper
	{
		/// <summary>
		/// A readable stream over the UTF-8 bytes of the string (no byte-order mark), positioned at
		/// its start; null reads as an empty string.
		/// </summary>
		public static MemoryStream GenerateStreamFromString(string value)
		{
			return new MemoryStream(new UTF8Encoding(false).GetBytes(value ?? string.Empty), false);
		}
	}
}
