using System;
using System.Security.Cryptography;
using System.Text;

namespace SelroLia.DOCs.Common.Helpers
{
	/// <summary>
	/// SHA-256 hashes of text (its UTF-8 bytes) and of bytes; the result is 32 bytes long.
	/// </summary>
	public static class ShaHelper
	{
		public static byte[] GetHashBytes(string text)
		{
			if (text == null)
				throw new ArgumentNullException(nameof(text));

			return GetHashBytes(Encoding.UTF8.GetBytes(text));
		}

		public static byte[] GetHashBytes(byte[] bytes)
		{
			if (bytes == null)
				throw new ArgumentNullException(nameof(bytes));

			using (var sha = SHA256.Create())
				return sha.ComputeHash(bytes);
		}
	}
}
