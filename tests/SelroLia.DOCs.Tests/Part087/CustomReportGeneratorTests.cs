using System;
using System.IO;
using System.Xml.Linq;

using SelroLia.DOCs.Tests.Helpers;

using Xunit;

namespace SelroLia.DOCs.Tests.Part087
{
	/// <summary>
	/// 087's custom report generator (DevExpress XtraReports, here its stand-in), loaded as 050's
	/// report generator entry loads it (module SelroLia.Reporting.Custom, class Generator): it
	/// builds 085's BOM data set, opens the report layout of the template and binds it to the
	/// data, then makes the document in the WPF application's thread; Mono has no WPF
	/// (PresentationFramework), so the generation stops there.
	/// </summary>
	public class CustomReportGeneratorTests : IDisposable
	{
		private readonly String _folder = Path.Combine(Path.GetTempPath(), "part087-" + Guid.NewGuid().ToString("N"));

		public CustomReportGeneratorTests()
		{
			Directory.CreateDirectory(_folder);
		}

		public void Dispose()
		{
			Directory.Delete(_folder, true);
		}

		[Fact]
		public void GeneratesUpToTheWpfApplicationMonoLacks()
		{
			var template = Path.Combine(_folder, "template.repx");
			new XDocument(new XElement("XtraReport", new XElement("Label", new XAttribute("Text", "Bill of materials")))).Save(template);
			var report = Path.Combine(_folder, "report.prnx");

			var generator = ReportGeneratorLoader.Create("SelroLia.Reporting.Custom", "SelroLia.Reporting.Custom.Generator");
			Assert.Equal("prnx", generator.DefaultReportFileExtension);
			var error = Assert.ThrowsAny<Exception>(() => generator.Generate(new TestReportContext(template, report, master => { })));

			Assert.Contains("PresentationFramework", error.ToString());
			Assert.False(File.Exists(report));
		}
	}
}
