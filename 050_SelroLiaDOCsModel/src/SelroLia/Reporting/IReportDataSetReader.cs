using System.Data;

namespace SelroLia.Reporting
{
	/// <summary>
	/// Fills a report's data set with the objects of its context.
	/// </summary>
	public interface IReportDataSetReader
	{
		/// <summary>
		/// Fills the master table and the tables related to it, as their extended properties ask.
		/// </summary>
		void FillDataSet(DataTable masterTable);
	}
}
