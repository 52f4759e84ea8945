using System;
using System.Data;
using System.Reflection;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References.Reporting;
using SelroLia.Reporting;

namespace SelroLia.DOCs.Tests.Helpers
{
	/// <summary>
	/// The loader's part of a report generation, done without a session: 050's
	/// <c>ReportGenerator.CreateGenerator(false)</c> as it runs for a generator entry's module and
	/// class (the entry itself is a reference object of the server).
	/// </summary>
	public static class ReportGeneratorLoader
	{
		public static IReportGenerator Create(String moduleName, String className, ServerConnection connection = null)
		{
			var assembly = Assembly.Load(moduleName);
			var type = assembly.GetType(className, true);

			return type.GetConstructor(new[] { typeof(ServerConnection) }) != null
				? (IReportGenerator)Activator.CreateInstance(type, new Object[] { connection })
				: (IReportGenerator)Activator.CreateInstance(type);
		}
	}

	/// <summary>
	/// 050's generation context, with the objects' data read by the test instead of from the
	/// server: the reader fills the master table the generator made the schema of.
	/// </summary>
	public class TestReportContext : ReportGenerationContext, IReportGenerationContext
	{
		private readonly Action<DataTable> _fill;

		public TestReportContext(String templatePath, String reportPath, Action<DataTable> fill)
		{
			TemplateFilePath = templatePath;
			ReportFilePath = reportPath;
			_fill = fill;
		}

		IReportDataSetReader IReportGenerationContext.ReportDataSetReader => new Reader(_fill);

		private class Reader : IReportDataSetReader
		{
			private readonly Action<DataTable> _fill;

			public Reader(Action<DataTable> fill)
			{
				_fill = fill;
			}

			public void FillDataSet(DataTable masterTable)
			{
				// As 050's reader, the key column comes before the rows.
				DataSetReportGenerator.GetPrimaryKeyColumn(masterTable);
				_fill?.Invoke(masterTable);
			}
		}
	}
}
