/*
 * Filter criteria for the sessions log, serialized as a data contract and rendered to one log
 * line. ToLogString builds the base text, then an event-types section, then a configuration
 * section, and concatenates them in that order.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Interfaces;

namespace SelroLia.DOCs.Data.Logging.SessionsLog
{
	/// <summary>
	/// Класс, описывающий параметры фильтрации событий для журнала событий "Сессии"
	/// </summary>
	[DataContract]
	[DebuggerDisplay("{ToLogString()}")]
	public class SessionLogEventFilter : BaseLogEventFilter, IToLogString
	{
		/// <summary>
		/// Фильтрация по типам событий
		/// </summary>
		[DataMember(Order = 101, EmitDefaultValue = false)]
		public virtual SessionLogEventType[] EventTypes { get; set; } = Array.Empty<SessionLogEventType>();

		/// <summary>
		/// Фильтрация по названиям конфигураций
		/// </summary>
		[DataMember(Order = 100, EmitDefaultValue = false)]
		public virtual string[] ConfigurationName { get; set; }

		#region IToLogString

		public string ToLogString()
		{
			string baseInfo = base.ToLogString();

			string eventTypesInfo = string.Empty;
			if (EventTypes?.Length > 0)
			{
				eventTypesInfo = string.Join(",", EventTypes.Select(et => et.EnumToString()));
			}
			eventTypesInfo = ";EventTypes:[" + eventTypesInfo + "]";

			string configurationNamesInfo = string.Empty;
			// ConfigurationName has no initializer, so it is null until set; the null-conditional
			// test turns that into ';ConfigurationName:[]'.
			if (ConfigurationName?.Length > 0)
			{
				configurationNamesInfo = string.Join(",", ConfigurationName);
			}
			configurationNamesInfo = ";ConfigurationName:[" + configurationNamesInfo + "]";

			// This output order differs from the DataMember order, where ConfigurationName (100)
			// precedes EventTypes (101).
			return baseInfo + eventTypesInfo + configurationNamesInfo;
		}

		#endregion IToLogString
	}
}
