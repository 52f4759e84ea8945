using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Logging.DataLog
{
	/// <summary>
	/// Фильтр параметров журнала данных.
	/// </summary>
	[DataContract]
	public class DataLogFilterParameters : BaseLogFilterParameters
	{
	}
}
