// Stand-in for DevExpress's RichEditDocumentServer.LoadDocument/SaveDocument and DocumentFormat
// (DevExpress.XtraRichEdit): a document read from an RTF stream, written as RTF or as an
// OpenDocument text (its paragraphs, without formatting).
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace DevExpress.XtraRichEdit
{
	public enum DocumentFormat
	{
		Undefined,
		PlainText,
		Rtf,
		Html,
		OpenDocument,
	}

	public partial class RichEditDocumentServer
	{
		/// <summary>
		/// Unlike DevExpress, which also loads plain text and OpenDocument, this stub reads only
		/// RTF and HTML and throws NotSupportedException for any other format.
		/// </summary>
		public void LoadDocument(Stream stream, DocumentFormat format)
		{
			var text = new StreamReader(stream).ReadToEnd();
			switch (format)
			{
				case DocumentFormat.Rtf:
					RtfText = text;
					break;
				case DocumentFormat.Html:
					HtmlText = text;
					break;
				default:
					throw new System.NotSupportedException(format.ToString());
			}
		}

		/// <summary>
		/// Only RTF and OpenDocument are written here, and other formats throw, where DevExpress
		/// saves them too.
		/// </summary>
		public void SaveDocument(string path, DocumentFormat format)
		{
			switch (format)
			{
				case DocumentFormat.Rtf:
					File.WriteAllText(path, RtfText);
					break;
				case DocumentFormat.OpenDocument:
					WriteOpenDocument(path);
					break;
				default:
					throw new System.NotSupportedException(format.ToString());
			}
		}

		private void WriteOpenDocument(string path)
		{
			XNamespace office = "urn:oasis:names:tc:opendocument:xmlns:office:1.0";
			XNamespace text = "urn:oasis:names:tc:opendocument:xmlns:text:1.0";
			var paragraphs = Document.Text.Split(new[] { "\r\n" }, System.StringSplitOptions.None);
			var content = new XDocument(new XElement(office + "document-content",
				new XAttribute(XNamespace.Xmlns + "office", office.NamespaceName),
				new XAttribute(XNamespace.Xmlns + "text", text.NamespaceName),
				new XAttribute(office + "version", "1.2"),
				new XElement(office + "body", new XElement(office + "text", paragraphs.Select(p => new XElement(text + "p", p))))));

			File.Delete(path);
			using (var archive = ZipFile.Open(path, ZipArchiveMode.Create))
			{
				// The mimetype comes first and is stored, as the format asks.
				using (var writer = new StreamWriter(archive.CreateEntry("mimetype", CompressionLevel.NoCompression).Open()))
				{
					writer.Write("application/vnd.oasis.opendocument.text");
				}
				using (var stream = archive.CreateEntry("content.xml").Open())
				{
					content.Save(stream);
				}
			}
		}
	}
}
