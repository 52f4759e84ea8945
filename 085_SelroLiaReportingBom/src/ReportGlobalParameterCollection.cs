using System.Collections.Generic;

namespace SelroLia.Reporting.Bom
{
	/// <summary>
	/// Представляет коллекцию глобальных параметров отчета
	/// </summary>
	public class ReportGlobalParameterCollection : List<ReportGlobalParameter>
	{
	}
}
