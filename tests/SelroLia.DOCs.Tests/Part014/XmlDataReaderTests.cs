/*
 * Writes one exchange file with TextDataManager's XML writer and reads it back with its reader, in
 * the order the writer produced it. WriteFile registers Catalog, writes the file and returns the
 * rewound stream, so each test reads a fresh copy. Each Read call names the node it expects. A
 * missing name yields false or null without consuming anything, and ReadEndObject skips children
 * left unread.
 */
using System;
using System.Collections.Generic;
using System.IO;

using SelroLia.DOCs.Common.TextSerializers;

using Xunit;

namespace SelroLia.DOCs.Tests.Part014
{
	/// <summary>
	/// An exchange file written by the export's writer is read back by the import's reader from
	/// TextDataManager, section by section, as XmlImportGateway reads it.
	/// </summary>
	public class XmlDataReaderTests
	{
		/// <summary>
		/// Serialized as an element named after the class, which GetNextName later reports as
		/// "Catalog".
		/// </summary>
		public class Catalog
		{
			public string Name { get; set; }
		}

		private static MemoryStream WriteFile()
		{
			// Catalog must be registered before Serialize, because an unregistered type throws, as
			// XmlDataWriterTests shows.
			XmlDataWriter.Register<Catalog>();
			var output = new MemoryStream();
			// The last argument leaves output open after the writer is disposed, so it can be
			// rewound and returned.
			using (TextDataWriter writer = TextDataManager.CreateWriter(output, TextFormats.Xml, true))
			{
				writer.WriteStartDocument();
				writer.WriteComment("export settings");
				writer.WriteStartElement("ExchangeFile");
				writer.WriteForcedElement("SchemaVersion", 17003);
				writer.WriteForcedElement("Created", new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc));
				writer.WriteStartArray("References");
				writer.WriteStartObject("Reference");
				writer.WriteAttribute("Caption", "Parts");
				writer.WriteAttribute("Guid", new Guid("0f8fad5b-d9cb-469f-a165-70867728950e"));
				writer.WriteForcedArray("Ids", new[] { 3, 4 });
				writer.WriteElementString("Unread", "skipped by ReadEndObject");
				writer.WriteEndObject();
				writer.WriteStartObject("Reference");
				writer.WriteAttribute("Caption", "Empty");
				// The second Reference has only a caption, with no Guid and no Ids, so the reading
				// loop must cope with absent children.
				writer.WriteEndObject();
				writer.WriteEndArray();
				writer.Serialize(new Catalog { Name = "Main" });
				writer.WriteEndElement();
				writer.WriteEndDocument();
				writer.Flush();
			}

			output.Position = 0;
			return output;
		}

		[Fact]
		public void ExchangeFile_ReadsBackSectionBySection()
		{
			using (TextDataReader reader = TextDataManager.CreateReader(WriteFile(), TextFormats.Xml))
			{
				reader.ReadStartDocument();
				Assert.True(reader.ReadStartElement("ExchangeFile"));
				Assert.Equal(17003, reader.ReadIntElement("SchemaVersion"));
				// ToUniversalTime makes the comparison independent of the DateTime kind the reader
				// returns.
				Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc), reader.ReadDateTimeElement("Created").ToUniversalTime());
				// An absent element gives null and consumes nothing, so References is still next.
				Assert.Null(reader.ReadNullableIntElement("Missing"));

				var captions = new List<string>();
				var ids = new List<int>();
				Guid guid = Guid.Empty;
				Assert.True(reader.ReadStartArray("References"));
				while (reader.IsObject("Reference"))
				{
					string caption = null;
					// Attributes are read in the callback passed to ReadStartObject, while the
					// reader is still on the object's start tag.
					reader.ReadStartObject("Reference", () => caption = reader.ReadStringAttribute("Caption"));
					captions.Add(caption);
					// Only the first Reference carries a Guid, so it is read just once.
					if (guid == Guid.Empty)
						guid = reader.ReadGuidAttribute("Guid");
					// ReadArray appends to ids. The second Reference has no Ids and adds nothing,
					// which leaves {3, 4}.
					reader.ReadArray("Ids", ids);
					// Skips the unread "Unread" element of the first Reference before moving on.
					reader.ReadEndObject();
				}
				reader.ReadEndArray();

				Assert.Equal(new[] { "Parts", "Empty" }, captions);
				Assert.Equal(new Guid("0f8fad5b-d9cb-469f-a165-70867728950e"), guid);
				Assert.Equal(new[] { 3, 4 }, ids);

				// GetNextName peeks without consuming, so Deserialize still finds the Catalog
				// element.
				Assert.Equal("Catalog", reader.GetNextName());
				Assert.Equal("Main", reader.Deserialize<Catalog>().Name);
				Assert.True(reader.IsEndElement("ExchangeFile"));
				reader.ReadEndElement();
			}
		}

		[Fact]
		public void ReadStartElement_OfAnotherElement_ReadsNothing()
		{
			using (TextDataReader reader = TextDataManager.CreateReader(WriteFile(), TextFormats.Xml))
			{
				reader.ReadStartDocument();
				// The next element is ExchangeFile, so asking for References returns false and the
				// following call still succeeds.
				Assert.False(reader.ReadStartElement("References"));
				Assert.True(reader.ReadStartElement("ExchangeFile"));
				// The same holds inside: the next child is SchemaVersion, as GetNextName confirms.
				Assert.False(reader.ReadStartArray("References"));
				Assert.Equal("SchemaVersion", reader.GetNextName());
			}
		}
	}
}
