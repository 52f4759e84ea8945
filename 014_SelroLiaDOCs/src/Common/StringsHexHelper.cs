using System;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// Hexadecimal text of binary values, as a database returns a binary column read as text.
	/// </summary>
	public static class StringsHexHelper
	{
		/// <summary>
		/// The bytes written as hex digits, two a byte ("0A1b" gives 0x0A, 0x1B); an odd count of
		/// digits takes a leading zero. Null or empty text gives no bytes.
		/// </summary>
		public static byte[] HEX2Bytes(string hex)
		{
			if (string.IsNullOrEmpty(hex))
				return Array.Empty<byte>();

			if (hex.Length % 2 != 0)
				hex = "0" + hex;

			var bytes = new byte[hex.Length / 2];
			for (int i = 0; i < bytes.Length; i++)
				bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);

			return bytes;
		}
	}
}
