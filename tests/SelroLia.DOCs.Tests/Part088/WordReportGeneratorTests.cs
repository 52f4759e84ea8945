/*
 * Tests of the Word report generator, loaded by module and class name. Each test writes a .docx
 * template with the WriteTemplate, Paragraph, Field, Cell and Row helpers, then runs the generator
 * through a TestReportContext whose callback fills the master table built from the template's
 * schema. Afterwards it opens the written report with the Open XML SDK and checks the text. xUnit
 * creates one instance per test, so each test gets its own temporary folder, made in the
 * constructor and deleted in Dispose. Child rows are tied to their parent row through the relation
 * whose "Tag" extended property names the template row.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

using SelroLia.DOCs.Tests.Helpers;
using SelroLia.Reporting;

using Xunit;

namespace SelroLia.DOCs.Tests.Part088
{
	/// <summary>
	/// 088's Word report generator, loaded as 050's report generator entry loads it
	/// (module SelroLia.Reporting.MicrosoftOffice, class WordReportGenerator): it reads the
	/// template's custom XML tags as the data set's schema, and writes the report from the data.
	/// </summary>
	public class WordReportGeneratorTests : IDisposable
	{
		/// <summary>
		/// ReportGeneratorLoader.Create takes this pair to find and create the generator.
		/// </summary>
		private const String Module = "SelroLia.Reporting.MicrosoftOffice";
		private const String ClassName = "SelroLia.Reporting.MicrosoftOffice.WordReportGenerator";

		/// <summary>
		/// The "N" GUID gives each test instance its own folder, so tests do not share templates,
		/// reports or logs.
		/// </summary>
		private readonly String _folder = Path.Combine(Path.GetTempPath(), "part088-" + Guid.NewGuid().ToString("N"));

		public WordReportGeneratorTests()
		{
			Directory.CreateDirectory(_folder);
		}

		public void Dispose()
		{
			// The recursive delete also removes the reports, any subfolders and the generator's
			// log.
			Directory.Delete(_folder, true);
		}

		[Fact]
		public void WritesTheReportFromTheTemplateAndTheData()
		{
			var template = Path.Combine(_folder, "template.docx");
			// The template has one field paragraph and one repeated table row, "Items", sorted by
			// its Name cell.
			WriteTemplate(template,
				Paragraph(Field("Designation")),
				new Table(Row("Items", "Name", Cell("#"), Cell("Name"), Cell("Amount"))));
			// The report goes into an "out" subfolder that the test never creates, and is opened
			// from there afterwards.
			var report = Path.Combine(_folder, "out", "report.docx");

			var generator = ReportGeneratorLoader.Create(Module, ClassName);
			generator.Generate(new TestReportContext(template, report, master =>
			{
				// The master table already has a Designation column, made from the template's
				// field during the schema pass.
				var product = AddRow(master, ("Designation", "АБВГ.301000.001"));
				AddChildRow(product, "Items", ("Name", "Plate"), ("Amount", "1"));
				AddChildRow(product, "Items", ("Name", "Bolt"), ("Amount", "4"));
				AddChildRow(product, "Items", ("Name", "Nut"), ("Amount", "2"));
			}));

			Assert.Equal("docx", generator.DefaultReportFileExtension);
			using (var document = WordprocessingDocument.Open(report, false))
			{
				var body = document.MainDocumentPart.Document.Body;
				Assert.Equal("АБВГ.301000.001", body.Elements<CustomXmlBlock>().Single().Elements<Paragraph>().First().InnerText);
				var rows = body.Descendants<TableRow>().Select(r => String.Join("|", r.Elements<TableCell>().Select(c => c.InnerText))).ToArray();
				// Rows come out sorted by Name as Bolt, Nut, Plate, and the "#" cell numbers them
				// 1 to 3 after the sort.
				Assert.Equal(new[] { "1|Bolt|4", "2|Nut|2", "3|Plate|1" }, rows);
			}

			// The template stays as it was.
			using (var document = WordprocessingDocument.Open(template, false))
			{
				// The template still holds its single CustomXmlRow, so the rows were not expanded
				// in the template file.
				Assert.Single(document.MainDocumentPart.Document.Body.Descendants<CustomXmlRow>());
			}
		}

		[Fact]
		public void AMissingTemplateIsReportedAndWritesNoReport()
		{
			var report = Path.Combine(_folder, "report.docx");

			var generator = ReportGeneratorLoader.Create(Module, ClassName);
			// With a null callback, nothing is filled, and the schema pass fails because the
			// template does not exist.
			var error = Assert.Throws<InvalidOperationException>(() =>
				generator.Generate(new TestReportContext(Path.Combine(_folder, "missing.docx"), report, null)));

			Assert.Contains("missing.docx", error.InnerException.Message);
			Assert.False(File.Exists(report));
			// The schema pass logged that it could not open the template.
			Assert.Contains("missing.docx", File.ReadAllText(Path.Combine(_folder, ClassName + ".log")));
		}

		/// <summary>
		/// How a field's value replaces the template's text: as it is, in words for the money
		/// format "$", line by line with breaks between, and the text "Error" for a field the data
		/// does not hold.
		/// </summary>
		[Theory]
		[InlineData("Price", "$", "1234.5", "Одна тысяча двести тридцать четыре рубля 50 копеек")]
		[InlineData("Price", "", "1234.5", "1234.5")]
		[InlineData("Note", "", "first\r\nsecond", "first<br>second")]
		public void ReplacesAFieldByItsValue(String name, String format, String value, String expected)
		{
			var template = Path.Combine(_folder, "field.docx");
			WriteTemplate(template, Paragraph(Field(name, format)));
			var report = Path.Combine(_folder, "field-out.docx");

			ReportGeneratorLoader.Create(Module, ClassName).Generate(new TestReportContext(template, report, master =>
			{
				if (Environment.NewLine != "\r\n")
				{
					// The value then carries this platform's line break, which is what turns into
					// a Break in the report.
					value = value.Replace("\r\n", Environment.NewLine);
				}
				AddRow(master, (name, value));
			}));

			using (var document = WordprocessingDocument.Open(report, false))
			{
				var paragraph = document.MainDocumentPart.Document.Body.Descendants<Paragraph>().Single();
				// Text elements give their text, Break elements "<br>", and everything else
				// nothing, so "first\r\nsecond" reads as "first<br>second".
				var text = String.Concat(paragraph.Descendants().Select(e => e is Text t ? t.Text : e is Break ? "<br>" : ""));
				Assert.Equal(expected, text);
			}
		}

		/// <summary>
		/// A row with no value in the sort column is sorted before the others, and the list is
		/// still written.
		/// </summary>
		[Fact]
		public void SortsARowWithAnEmptySortCellFirst()
		{
			var template = Path.Combine(_folder, "sort.docx");
			WriteTemplate(template, new Table(Row("Items", "Name", Cell("Name"), Cell("Amount"))));
			var report = Path.Combine(_folder, "sort-out.docx");

			ReportGeneratorLoader.Create(Module, ClassName).Generate(new TestReportContext(template, report, master =>
			{
				var product = AddRow(master);
				AddChildRow(product, "Items", ("Name", "Plate"), ("Amount", "1"));
				// This child has no Name, so its row is written as "|4".
				AddChildRow(product, "Items", ("Amount", "4"));
				AddChildRow(product, "Items", ("Name", "Bolt"), ("Amount", "2"));
			}));

			using (var document = WordprocessingDocument.Open(report, false))
			{
				var rows = document.MainDocumentPart.Document.Body.Descendants<TableRow>().Select(r => String.Join("|", r.Elements<TableCell>().Select(c => c.InnerText))).ToArray();
				Assert.Equal(new[] { "|4", "Bolt|2", "Plate|1" }, rows);
			}
		}

		private static DataRow AddRow(DataTable table, params (String column, String value)[] values)
		{
			var row = table.NewRow();
			foreach (var (column, value) in values)
			{
				// The column must already exist in the schema-built table; otherwise the DataRow
				// indexer throws ArgumentException.
				row[column] = value;
			}
			table.Rows.Add(row);
			return row;
		}

		private static void AddChildRow(DataRow parent, String tag, params (String column, String value)[] values)
		{
			// Single throws unless exactly one child relation carries the tag.
			var relation = parent.Table.ChildRelations.Cast<DataRelation>().Single(r => (String)r.ExtendedProperties["Tag"] == tag);
			var row = AddRow(relation.ChildTable, values);
			// Copying the parent's key into the child's first foreign column is what joins the
			// child to its parent row.
			row[relation.ChildColumns[0]] = parent[relation.ParentColumns[0]];
		}

		// The report's body: a DOCsWordReport block, repeated for each object of the report.
		internal static void WriteTemplate(String path, params OpenXmlElement[] content)
		{
			using (var document = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
			{
				// The block is marked Repeated and is identified by its Uri and Element.
				var block = new CustomXmlBlock(Properties(("Repeated", "true"))) { Uri = "DOCsWordReportScheme", Element = "DOCsWordReport" };
				block.Append(content);
				document.AddMainDocumentPart().Document = new Document(new Body(block));
			}
		}

		private static CustomXmlProperties Properties(params (String name, String value)[] attributes)
		{
			return new CustomXmlProperties(attributes.Select(a => new CustomXmlAttribute { Name = a.name, Val = a.value }));
		}

		internal static Paragraph Paragraph(params OpenXmlElement[] content)
		{
			return new Paragraph(content);
		}

		internal static CustomXmlRun Field(String name, String format = "")
		{
			var properties = String.IsNullOrEmpty(format) ? Properties(("Name", name)) : Properties(("Name", name), ("Format", format));
			// The run's text is the placeholder "[name]", and the Format attribute is added only
			// when a format is given.
			return new CustomXmlRun(properties, new Run(new Text("[" + name + "]"))) { Element = "Field" };
		}

		private static TableCell Cell(String name)
		{
			return new TableCell(Paragraph(Field(name)));
		}

		private static CustomXmlRow Row(String name, String sort, params TableCell[] cells)
		{
			// The row carries its name and, in Sort, the name of the column its copies are sorted
			// by.
			return new CustomXmlRow(Properties(("Name", name), ("Sort", sort)), new TableRow(cells)) { Element = "Row" };
		}
	}
}
