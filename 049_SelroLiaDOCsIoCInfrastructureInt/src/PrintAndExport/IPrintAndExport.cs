/*
 * Exports to a named file as a chosen type, with a flag for printing selected rows only.
 */
using SelroLia.DOCs.IoC.Infrastructure.Enums.PrintAndExport;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.PrintAndExport
{
	public interface IPrintAndExport
	{
		bool PrintSelectedRowsOnly { get; set; }

		void Export(string fileName, PrintAndExportType type);
	}
}
