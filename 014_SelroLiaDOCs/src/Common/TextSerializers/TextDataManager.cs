using System;
using System.IO;

namespace SelroLia.DOCs.Common.TextSerializers
{
	/// <summary>
	/// Makes the TextDataWriter and TextDataReader of a data format. Only XML has a writer and a
	/// reader; JSON and binary data are refused with NotSupportedException.
	/// </summary>
	public static class TextDataManager
	{
		/// <summary>
		/// Reader of a data file in the default (XML) format.
		/// </summary>
		public static TextDataReader CreateReader(Stream input) => CreateReader(input, TextFormats.Xml);

		/// <summary>
		/// Reader of a data file; with detectFormat the format is told by the file's first bytes
		/// (<see cref="ParseFormat"/>), else it is XML.
		/// </summary>
		public static TextDataReader CreateReader(Stream input, bool detectFormat)
		{
			if (!detectFormat)
				return CreateReader(input);

			var (format, stream) = ParseFormat(input, true, false);
			return CreateReader(stream, format);
		}

		/// <summary>
		/// Tells a data stream's format by its first bytes after a UTF-8 byte order mark and white
		/// space: '&lt;' is XML, '{' or '[' JSON (when allowJson), anything else binary data (when
		/// allowBinary; otherwise NotSupportedException). The stream returned is read from where
		/// the input stood (a stream that cannot seek is read into memory first).
		/// </summary>
		public static (TextFormats Format, Stream Stream) ParseFormat(Stream input, bool allowJson, bool allowBinary)
		{
			if (input == null)
				throw new ArgumentNullException(nameof(input));

			if (!input.CanSeek)
			{
				var copy = new MemoryStream();
				input.CopyTo(copy);
				copy.Position = 0;
				input = copy;
			}

			long position = input.Position;
			int first;
			try
			{
				var buffer = new byte[256];
				int count = input.Read(buffer, 0, buffer.Length);
				int i = count >= 3 && buffer[0] == 0xEF && buffer[1] == 0xBB && buffer[2] == 0xBF ? 3 : 0;
				while (i < count && char.IsWhiteSpace((char)buffer[i]))
					i++;
				first = i < count ? buffer[i] : -1;
			}
			finally
			{
				input.Position = position;
			}

			if (first == '<')
				return (TextFormats.Xml, input);
			if (allowJson && (first == '{' || first == '['))
				return (TextFormats.Json, input);
			if (allowBinary)
				return (TextFormats.Binary, input);

			throw new NotSupportedException("Unknown data format.");
		}

		public static TextDataReader CreateReader(Stream input, TextFormats format)
		{
			switch (format)
			{
				case TextFormats.Xml:
					return new XmlDataReader(input);
				default:
					throw new NotSupportedException($"No text reader for the {format} format.");
			}
		}

		public static TextDataWriter CreateWriter(Stream output, TextFormats format, bool indent)
		{
			switch (format)
			{
				case TextFormats.Xml:
					return new XmlDataWriter(output, indent);
				default:
					throw new NotSupportedException($"No text writer for the {format} format.");
			}
		}
	}
}
