using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Reporting;
using SelroLia.DOCs.Tests.Helpers;
using SelroLia.Reporting.Odt;

using Xunit;

namespace SelroLia.DOCs.Tests.Part089
{
	/// <summary>
	/// 089's OpenDocument text generator: loaded as 050's report generator entry loads it (module
	/// SelroLia.Reporting.Odt, class OdtGenerator), it copies the template to the report path and
	/// fills the copy's paragraphs from the report's objects.
	/// </summary>
	public class OdtGeneratorTests : IDisposable
	{
		private const String Module = "SelroLia.Reporting.Odt";
		private const String ClassName = "SelroLia.Reporting.Odt.OdtGenerator";

		private static readonly XNamespace Office = "urn:oasis:names:tc:opendocument:xmlns:office:1.0";
		private static readonly XNamespace Text = "urn:oasis:names:tc:opendocument:xmlns:text:1.0";
		private static readonly XNamespace Table = "urn:oasis:names:tc:opendocument:xmlns:table:1.0";

		private readonly String _folder = Path.Combine(Path.GetTempPath(), "part089-" + Guid.NewGuid().ToString("N"));

		public OdtGeneratorTests()
		{
			Directory.CreateDirectory(_folder);
		}

		public void Dispose()
		{
			Directory.Delete(_folder, true);
		}

		/// <summary>
		/// With no session there are no objects of the server to report on: the report is the
		/// template's copy with the template paragraphs taken out, one filled copy per object.
		/// </summary>
		[Fact]
		public void WritesTheReportFromTheTemplate()
		{
			var template = WriteTemplate("template.odt", "Bill of {Name}", "@foreach {Items}", "{Position}. {Name}", "@endforeach");
			var report = Path.Combine(_folder, "out", "report.odt");

			var context = NoObjects();
			context.TemplateFilePath = template;
			context.ReportFilePath = report;
			var generator = ReportGeneratorLoader.Create(Module, ClassName);
			generator.Generate(context);

			Assert.Equal(".odt", generator.DefaultReportFileExtension);
			Assert.Empty(Paragraphs(report));
			using (var archive = ZipFile.OpenRead(report))
			{
				Assert.Equal("application/vnd.oasis.opendocument.text", new StreamReader(archive.GetEntry("mimetype").Open()).ReadToEnd());
			}
			Assert.Equal(4, Paragraphs(template).Length);
		}

		[Fact]
		public void AMissingTemplateIsReportedAndWritesNoReport()
		{
			var report = Path.Combine(_folder, "report.odt");
			var context = NoObjects();
			context.TemplateFilePath = Path.Combine(_folder, "missing.odt");
			context.ReportFilePath = report;

			var error = Assert.Throws<InvalidOperationException>(() => ReportGeneratorLoader.Create(Module, ClassName).Generate(context));

			Assert.Contains("missing.odt", error.InnerException.Message);
			Assert.False(File.Exists(report));
		}

		/// <summary>
		/// The fields of the template ({path}) are replaced by the object's values, an unknown one by
		/// nothing; a loop repeats its paragraphs for each object under its path; the whole
		/// template is written once for each object of the report.
		/// </summary>
		[Fact]
		public void ReplacesTheFieldsOfTheTemplateForEachObject()
		{
			var report = WriteTemplate("fields.odt", "Bill of {Name}{Unknown}", "@foreach {Items}", "{Position}. {Name}", "@endforeach");
			var objects = new List<ISourceObject>
			{
				new Item(("Name", "Frame"), ("Items", new[] { new Item(("Position", "1"), ("Name", "Plate")), new Item(("Position", "2"), ("Name", "Bolt")) })),
				new Item(("Name", "Cover"), ("Items", new[] { new Item(("Position", "1"), ("Name", "Sheet")) })),
			};

			new OdtGeneratorInternal().Generate(new ReportContext(report, objects));

			Assert.Equal(new[] { "Bill of Frame", "1. Plate", "2. Bolt", "Bill of Cover", "1. Sheet" }, Paragraphs(report));
		}

		/// <summary>
		/// A header marked hide that is never filled, as on a report on no objects, leaves no table.
		/// </summary>
		[Fact]
		public void AHiddenHeaderOfNoObjectsLeavesNoTable()
		{
			var report = WriteTemplate("header.odt", "@th hide", TableOf(new[] { "Name" }), "@endth");

			new OdtGeneratorInternal().Generate(new ReportContext(report, new List<ISourceObject>()));

			Assert.Empty(Paragraphs(report));
		}

		/// <summary>
		/// A word that only ends in the letters of a keyword ("somewhere") is text, and the
		/// paragraphs after it are filled as well.
		/// </summary>
		[Fact]
		public void AWordEndingInAKeywordIsText()
		{
			var report = WriteTemplate("words.odt", "Bill of {Name}", "Made somewhere", "Total for {Name}");
			var objects = new List<ISourceObject> { new Item(("Name", "Frame")) };

			new OdtGeneratorInternal().Generate(new ReportContext(report, objects));

			Assert.Equal(new[] { "Bill of Frame", "Made somewhere", "Total for Frame" }, Paragraphs(report));
		}

		/// <summary>
		/// Each row of the row template is copied into the header's table for each object.
		/// </summary>
		[Fact]
		public void FillsEveryRowOfTheRowTemplate()
		{
			var report = WriteTemplate("rows.odt", "@th", TableOf(new[] { "Name" }), "@foreach {Items}", "@tr", TableOf(new[] { "{Name}" }, new[] { "{Position}" }), "@endtr", "@endforeach", "@endth");
			var objects = new List<ISourceObject>
			{
				new Item(("Items", new[] { new Item(("Position", "1"), ("Name", "Plate")), new Item(("Position", "2"), ("Name", "Bolt")) })),
			};

			new OdtGeneratorInternal().Generate(new ReportContext(report, objects));

			Assert.Equal(new[] { "Name", "Plate", "1", "Bolt", "2" }, Paragraphs(report));
		}

		/// <summary>
		/// A template that fails to parse leaves the report's file closed.
		/// </summary>
		[Fact]
		public void AFailedFillLeavesTheReportFileClosed()
		{
			var report = WriteTemplate("broken.odt", "@foreach {Items}", "{Name}");

			Assert.ThrowsAny<Exception>(() => new OdtGeneratorInternal().Generate(new ReportContext(report, new List<ISourceObject>())));

			using (File.Open(report, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
			{
			}
		}

		// The context of a report on no objects (the client's context made for a selection).
		private static ReportGenerationContext NoObjects()
		{
#pragma warning disable CS0618
			return new ReportGenerationContext(new List<ReferenceObjectWithLink>());
#pragma warning restore CS0618
		}

		// The template's body: a paragraph for each text, and the tables as they are.
		private String WriteTemplate(String name, params Object[] paragraphs)
		{
			var path = Path.Combine(_folder, name);
			var content = new XDocument(
				new XElement(Office + "document-content",
					new XAttribute(XNamespace.Xmlns + "office", Office.NamespaceName),
					new XAttribute(XNamespace.Xmlns + "text", Text.NamespaceName),
					new XAttribute(XNamespace.Xmlns + "table", Table.NamespaceName),
					new XElement(Office + "body",
						new XElement(Office + "text", paragraphs.Select(p => p as XElement ?? new XElement(Text + "p", p))))));

			using (var archive = ZipFile.Open(path, ZipArchiveMode.Create))
			{
				using (var writer = new StreamWriter(archive.CreateEntry("mimetype", CompressionLevel.NoCompression).Open()))
				{
					writer.Write("application/vnd.oasis.opendocument.text");
				}
				using (var stream = archive.CreateEntry("content.xml").Open())
				{
					content.Save(stream);
				}
			}

			return path;
		}

		// A table of one paragraph a cell.
		private static XElement TableOf(params String[][] rows)
		{
			return new XElement(Table + "table", rows.Select(r => new XElement(Table + "table-row", r.Select(c => new XElement(Table + "table-cell", new XElement(Text + "p", c))))));
		}

		private static String[] Paragraphs(String path)
		{
			using (var archive = ZipFile.OpenRead(path))
			using (var stream = archive.GetEntry("content.xml").Open())
			{
				return XDocument.Load(stream).Descendants(Text + "p").Select(p => p.Value).ToArray();
			}
		}

		private class Item : ISourceObject
		{
			private readonly Dictionary<String, Object> _values;

			public Item(params (String path, Object value)[] values)
			{
				_values = values.ToDictionary(v => v.path, v => v.value);
			}

			public IEnumerable<ISourceObject> GetObjects(String path)
			{
				return _values.TryGetValue(path, out var value) ? (IEnumerable<ISourceObject>)value : Enumerable.Empty<ISourceObject>();
			}

			public String GetParameterValue(String path)
			{
				return path != null && _values.TryGetValue(path, out var value) ? (String)value : String.Empty;
			}
		}
	}
}
