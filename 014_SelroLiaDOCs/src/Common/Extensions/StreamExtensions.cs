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
	}
}
