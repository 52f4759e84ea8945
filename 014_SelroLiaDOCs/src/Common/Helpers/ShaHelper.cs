using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SelroLia.DOCs.Common.Helpers
{
	/// <summary>
	/// SHA-256 hashes of texts, bytes and collections.
	/// </summary>
	public static class ShaHelper
	{
		private const char ItemSeparator = '\u001F';

		public static byte[] GetHashBytes(string text)
		{
			return GetHashBytes(Encoding.UTF8.GetBytes(text ?? string.Empty));
		}

		public static byte[] GetHashBytes(byte[] data)
		{
			using (var sha = SHA256.Create())
				return sha.ComputeHash(data ?? Array.Empty<byte>());
		}

		/// <summary>
		/// Hash of a set of values as hex text: the order of the items does not count, so equal
		/// sets give equal hashes.
		/// </summary>
		public static string GetCollectionHash<T>(IEnumerable<T> items)
		{
			var texts = (items ?? Enumerable.Empty<T>()).Select(ItemText).OrderBy(t => t, StringComparer.Ordinal);
			var hash = GetHashBytes(string.Join(ItemSeparator.ToString(), texts));
			return string.Concat(hash.Select(b => b.ToString("x2", CultureInfo.InvariantCulture)));
		}

		/// <summary>
		/// Hash of a sequence in its order, as a Guid (the first 16 bytes of the hash).
		/// </summary>
		public static Guid GetCollectionHashAsGuid<T>(IEnumerable<T> items)
		{
			var texts = (items ?? Enumerable.Empty<T>()).Select(ItemText);
			var hash = GetHashBytes(string.Join(ItemSeparator.ToString(), texts));
			var bytes = new byte[16];
			Array.Copy(hash, bytes, bytes.Length);
			return new Guid(bytes);
		}

		private static string ItemText<T>(T item)
		{
			return item == null ? "\0" : Convert.ToString(item, CultureInfo.InvariantCulture);
		}
	}
}
