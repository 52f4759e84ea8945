using System.IO;

namespace SelroLia.DOCs.Common.Extensions
{
	public static class StreamExtensions
	{
		/// <summary>
		/// Reads exactly <paramref name="count"/> bytes from the current position; throws
		/// <see cref="EndOfStreamException"/> when the stream ends first.
		/// </summary>
		public static byte[] ReadExactly(this Stream stream, int count)
		{
			var buffer = new byte[count];
			int offset = 0;
			while (offset < count)
			{
				int read = stream.Read(buffer, offset, count - offset);
				if (read == 0)
					throw new EndOfStreamException();
				offset += read;
			}
			return buffer;
		}

		/// <summary>
		/// True when the stream holds a package (a ZIP container); see ProductConfiguration.IsPackageStream.
		/// </summary>
		public static bool IsPackageStream(this Stream stream) => ProductConfiguration.IsPackageStream(stream);

		/// <summary>
		/// True when the stream, from its current position, starts with the header bytes; the
		/// position is left where it was. headerLength is the header's length.
		/// </summary>
		public static bool TryHeaderEquals(this Stream stream, byte[] header, out int headerLength)
		{
			headerLength = header.Length;
			long position = stream.Position;
			try
			{
				var buffer = new byte[header.Length];
				int offset = 0, read;
				while (offset < buffer.Length && (read = stream.Read(buffer, offset, buffer.Length - offset)) > 0)
					offset += read;

				return offset == buffer.Length && buffer.TryHeaderEquals(header, out _);
			}
			finally
			{
				stream.Position = position;
			}
		}

		/// <summary>
		/// True when the bytes start with the header bytes. headerLength is the header's length.
		/// </summary>
		public static bool TryHeaderEquals(this byte[] bytes, byte[] header, out int headerLength)
		{
			headerLength = header.Length;
			if (bytes.Length < header.Length)
				return false;

			for (int i = 0; i < header.Length; i++)
			{
				if (bytes[i] != header[i])
					return false;
			}

			return true;
		}
	}
}
