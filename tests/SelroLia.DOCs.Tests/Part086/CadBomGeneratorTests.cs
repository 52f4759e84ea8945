using System;
using System.Data;
using System.IO;

using SelroLia.DOCs.Tests.Helpers;
using SelroLia.Reporting;

using Xunit;

namespace SelroLia.DOCs.Tests.Part086
{
	/// <summary>
	/// 086's BOM generator, loaded as 050's report generator loads it, builds 085's data set and
	/// writes it into the report's CAD document, which it opens through the CAD program's API. The
	/// CAD stand-in refuses the session 081's loader asks for (no protection licence), so the job
	/// stops where the report document is opened. The template has no BOM properties (their
	/// serializer needs a server session): the data set is the defaults' single list.
	/// </summary>
	[Collection(CadProgramCollection.Name)]
	public class CadBomGeneratorTests
	{
		[Fact]
		public void StopsAtTheCadLicenceWhenItOpensTheReportDocument()
		{
			String folder = Path.Combine(Path.GetTempPath(), "cad086_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				String template = Path.Combine(folder, "template.grb");
				File.WriteAllText(template, "grb");
				var context = new TestReportContext(template, Path.Combine(folder, "report.grb"), master =>
				{
					// The columns 050's reader gives the rows of objects; two objects.
					master.Columns.Add("s_Guid", typeof(Guid));
					master.Columns.Add("s_ObjectId", typeof(Int32));
					master.Columns.Add("s_ReferenceId", typeof(Int32));
					master.Columns.Add("s_Selected", typeof(Boolean)).DefaultValue = false;
					DataSetReportGenerator.GetParentReferenceObjectColumn(master);
					for (var i = 0; i < 2; i++)
					{
						var row = master.NewRow();
						row["s_Guid"] = Guid.NewGuid();
						row["s_ObjectId"] = master.Rows.Count + 1;
						row["s_ReferenceId"] = 10;
						row["s_ParentComplexLinkId"] = Guid.NewGuid();
						master.Rows.Add(row);
					}
				});
				var generator = ReportGeneratorLoader.Create("SelroLia.Reporting.CAD", "SelroLia.Reporting.CAD.BomGenerator");
				using (new CadProgramScope())
				{
					var error = Assert.Throws<InvalidOperationException>(() => generator.Generate(context));
					Assert.Contains("protection licence", error.ToString());
				}
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}
	}
}
