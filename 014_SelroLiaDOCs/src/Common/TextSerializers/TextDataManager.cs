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
