using System;
using System.IO;
using System.Text;
using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.Common.Extensions
{
	/// <summary>
	/// Conversions of streams to memory, text and Base64, and a check of a stream's leading bytes.
	/// </summary>
	public static class StreamConversionExtensions
	{
		/// <summary>
		/// The stream copied into memory from its beginning; a MemoryStream is returned itself
		/// (see <see cref="StreamHelper.ToMemoryStream"/>).
		/// </summary>
		public static MemoryStream ToMemoryStream(this Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException(nameof(stream));

			return StreamHelper.ToMemoryStream(stream);
		}

		/// <summary>
		/// The whole content of the stream as UTF-16 (Unicode) text.
		/// </summary>
		public static string ToUnicodeString(this MemoryStream stream)
		{
			if (stream == null)
				throw new ArgumentNullException(nameof(stream));

			return Encoding.Unicode.GetString(stream.ToArray());
		}

		/// <summary>
		/// The whole content of the stream in Base64.
		/// </summary>
		public static string ToBase64String(this MemoryStream stream)
		{
			if (stream == null)
				throw new ArgumentNullException(nameof(stream));

			return Convert.ToBase64String(stream.ToArray());
		}

		/// <summary>
		/// Whether the stream begins with the given bytes. The stream is read from its beginning and
		/// its position is put back afterwards.
		/// </summary>
		public static bool StartsWith(this Stream stream, byte[] signature)
		{
			if (stream == null)
				throw new ArgumentNullException(nameof(stream));
			if (signature == null)
				throw new ArgumentNullException(nameof(signature));

			long position = stream.Position;
			try
			{
				stream.Position = 0;
				var buffer = new byte[signature.Length];
				int offset = 0;
				while (offset < buffer.Length)
				{
					int read = stream.Read(buffer, offset, buffer.Length - offset);
					if (read == 0)
						return false;
					offset += read;
				}

				for (int i = 0; i < signature.Length; i++)
				{
					if (buffer[i] != signature[i])
						return false;
				}

				return true;
			}
			finally
			{
				stream.Position = position;
			}
		}
	}
}
