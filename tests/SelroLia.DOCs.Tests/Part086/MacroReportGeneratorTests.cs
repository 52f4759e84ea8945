using System;
using System.IO;
using System.Linq;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Reporting;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Tests.Helpers;
using SelroLia.DOCs.Tests.Part050;
using SelroLia.Model.Model2D;
using SelroLia.Reporting.CAD.MacroGenerator.ReportModel;

using Xunit;

namespace SelroLia.DOCs.Tests.Part086
{
	/// <summary>
	/// 086's macro report generator, loaded as 050's report generator loads it, on objects of the
	/// system session: it copies the template to the report and opens the copy through the CAD
	/// program's API to run the report's macro in it. The CAD stand-in refuses the session 081's
	/// loader asks for (no protection licence), so the job stops where the report document is
	/// opened, before the macro runs.
	/// </summary>
	[Collection(CadProgramCollection.Name)]
	public class MacroReportGeneratorTests : IClassFixture<SessionRulesTests.SystemSession>
	{
		private readonly ServerConnection _connection;

		public MacroReportGeneratorTests(SessionRulesTests.SystemSession session) => _connection = session.Connection;

		[Fact]
		public void StopsAtTheCadLicenceWhenItOpensTheReportDocument()
		{
			String folder = Path.Combine(Path.GetTempPath(), "macro086_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				String template = Path.Combine(folder, "template.grb");
				String report = Path.Combine(folder, "reports", "report.grb");
				File.WriteAllText(template, "grb");
				var users = _connection.ReferenceCatalog.Find(SpecialReference.Users).CreateReference();
				// Two objects the test makes (new users, not saved).
				var objects = Enumerable.Range(0, 2).Select(i => new ReferenceObjectWithLink(users.CreateReferenceObject())).ToList();
#pragma warning disable CS0618 // the context's constructor the reference's commands use
				var context = new ReportGenerationContext(objects)
#pragma warning restore CS0618
				{
					TemplateFilePath = template,
					ReportFilePath = report,
					ReportGenerationCode = "public class ReportMacro : SelroLia.Reporting.CAD.MacroGenerator.Macros.ReportBaseMacroProvider { }",
					ReportGenerationCodeReferences = string.Empty
				};

				using (new CadProgramScope())
				{
					var generator = ReportGeneratorLoader.Create("SelroLia.Reporting.CAD", "SelroLia.Reporting.CAD.MacroGenerator.MacroReportGenerator");
					var error = Assert.ThrowsAny<Exception>(() => generator.Generate(context));
					Assert.Contains("protection licence", error.Message);
				}
				// The template was copied to the report before the document was opened.
				Assert.Equal("grb", File.ReadAllText(report));
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		/// <summary>
		/// A row's cell takes its text as lines: its own lines, each wrapped to the template's
		/// symbols per line after the last break within them (else at the limit), cut to the
		/// template's line count; the row takes as many table rows as its longest cell, one at
		/// least.
		/// </summary>
		[Theory]
		[InlineData("Bolt M8", null, null, "Bolt M8")]
		[InlineData("alpha beta gamma", 5, null, "alpha|beta|gamma")]
		[InlineData("Washer, flat", 8, null, "Washer,|flat")]
		[InlineData("abcdefgh", 3, null, "abc|def|gh")]
		[InlineData("abcdefgh", 3, 2, "abc|def")]
		[InlineData("one\r\ntwo", null, null, "one|two")]
		[InlineData("", 3, 2, "")]
		public void ACellWrapsItsTextToItsTemplatesLimits(String text, Int32? maxSymbols, Int32? maxRows, String lines)
		{
			var wrapped = new CellObjectTemplate("name", 1, null) { MaxSymbolCount = maxSymbols, MaxRowCount = maxRows };
			var row = new RowObject(new RowObjectTemplate(default(Table), new[] { new CellObjectTemplate("pos", 0, null), wrapped }));
			row.Cells.Single(c => c.Tag == "name").Text = text;

			var expected = lines.Length == 0 ? new String[0] : lines.Split('|');
			Assert.Equal(expected, row.Cells.Single(c => c.Tag == "name").GetLines());
			Assert.Equal(Math.Max(1, expected.Length), row.RowCount);
		}
	}
}
