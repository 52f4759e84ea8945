/*
 * Checks the XML writer that TextDataManager creates. An exchange file written through it loads
 * with XDocument, with the attribute, elements and serialized object where expected. Serialize of
 * an unregistered type throws InvalidOperationException, and asking for a JSON writer throws
 * NotSupportedException.
 */
using System;
using System.IO;
using System.Xml.Linq;

using SelroLia.DOCs.Common.TextSerializers;

using Xunit;

namespace SelroLia.DOCs.Tests.Part014
{
	/// <summary>
	/// The writer the export gets from TextDataManager: an exchange file written through it reads
	/// back as the XML the import expects.
	/// </summary>
	public class XmlDataWriterTests
	{
		public class Setting
		{
			public string Name { get; set; }

			public int Order { get; set; }
		}

		public class NotRegistered
		{
		}

		[Fact]
		public void ExportFile_IsWrittenAsXml_WithSerializedObjects()
		{
			// Registration is what lets Serialize accept Setting. NotRegistered is left
			// unregistered to show the failure.
			XmlDataWriter.Register<Setting>();
			var output = new MemoryStream();

			using (TextDataWriter writer = TextDataManager.CreateWriter(output, TextFormats.Xml, true))
			{
				writer.WriteStartDocument();
				writer.WriteComment("settings");
				writer.WriteStartElement("ExchangeFile");
				writer.WriteForcedElement("SchemaVersion", 17003);
				writer.WriteStartArray("Settings");
				// An attribute written right after WriteStartArray lands on the Settings element,
				// as the Count check shows.
				writer.WriteAttribute("Count", 1);
				// Each property becomes a child element named after it, under an element named
				// after the class.
				writer.Serialize(new Setting { Name = "View", Order = 2 });
				writer.WriteEndArray();
				writer.WriteEndElement();
				writer.WriteEndDocument();
				writer.Flush();

				// Output returns the very stream passed to CreateWriter.
				Assert.Same(output, writer.Output);
			}

			// The stream stays open for the caller, who sends or saves it.
			output.Position = 0;
			XDocument document = XDocument.Load(output);
			XElement root = document.Root;
			Assert.Equal("ExchangeFile", root.Name.LocalName);
			Assert.Equal("17003", root.Element("SchemaVersion").Value);
			XElement settings = root.Element("Settings");
			Assert.Equal("1", settings.Attribute("Count").Value);
			XElement setting = settings.Element("Setting");
			Assert.Equal("View", setting.Element("Name").Value);
			Assert.Equal("2", setting.Element("Order").Value);
		}

		[Fact]
		public void Serialize_OfATypeNotRegistered_Throws()
		{
			using (TextDataWriter writer = TextDataManager.CreateWriter(new MemoryStream(), TextFormats.Xml, false))
			{
				writer.WriteStartElement("Root");
				Assert.Throws<InvalidOperationException>(() => writer.Serialize(new NotRegistered()));
			}
		}

		[Fact]
		public void CreateWriter_RefusesFormatsWithoutWriter()
		{
			Assert.Throws<NotSupportedException>(() => TextDataManager.CreateWriter(new MemoryStream(), TextFormats.Json, false));
		}
	}
}
