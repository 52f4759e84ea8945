using System;
using System.IO;
using System.Linq;

using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Reporting;
using SelroLia.DOCs.Tests.Helpers;
using SelroLia.DOCs.Tests.Part050;
using SelroLia.Reporting;

using Xunit;

namespace SelroLia.DOCs.Tests.Part088
{
	/// <summary>
	/// 088's Word report on server objects in the system session: 050's reader loads the value the
	/// template names and the object was found without (the Users reference has a hierarchy group,
	/// so its load settings carry a hierarchy parameter list) and fills the data set the generator writes.
	/// </summary>
	public class ServerObjectsReportTests : IClassFixture<SessionRulesTests.SystemSession>
	{
		private readonly ServerConnection _connection;

		public ServerObjectsReportTests(SessionRulesTests.SystemSession session) => _connection = session.Connection;

		[Fact]
		public void AReportOfServerObjectsIsWrittenThroughTheModelsReader()
		{
			var folder = Path.Combine(Path.GetTempPath(), "part088-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				var template = Path.Combine(folder, "template.docx");
				WordReportGeneratorTests.WriteTemplate(template, WordReportGeneratorTests.Paragraph(WordReportGeneratorTests.Field("Client configuration")));
				var users = _connection.ReferenceCatalog.Find(Model.Structure.SpecialReference.Users).CreateReference();
				var fullName = users.ParameterGroup.Parameters.First(p => p.Name == "Full name");
				var objects = users.Find(fullName.Guid, "Administrator").Select(o => new ReferenceObjectWithLink(o)).ToList();
				var context = ReportGenerationContexelreRio.CreateContext(objects, ReportContentType.SimpleBase);
				context.TemplateFilePath = template;
				context.ReportFilePath = Path.Combine(folder, "report.docx");

				ReportGeneratorLoader.Create("SelroLia.Reporting.MicrosoftOffice", "SelroLia.Reporting.MicrosoftOffice.WordReportGenerator", _connection).Generate(context);

				using (var document = WordprocessingDocument.Open(context.ReportFilePath, false))
					Assert.Equal("11fda81d-d05f-5fb5-9903-493425e254af", document.MainDocumentPart.Document.Body.Descendants<Paragraph>().Single().InnerText, ignoreCase: true);
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}
	}
}
