/*
 * Filter criteria for the stage-change log, serialized as a data contract, with a one-line text
 * form. ToLogString appends event types, stages and schemes after the base filter's text. It
 * writes each section even when its array is null or empty.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Interfaces;

namespace SelroLia.DOCs.Data.Logging.StagesLog
{
	/// <summary>
	/// Класс, описывающий параметры фильтрации событий для журнала событий "Журнал изменений стадий"
	/// </summary>
	[DataContract]
	[DebuggerDisplay("{ToLogString()}")]
	public class StagesLogEventFilter : BaseLogEventFilter, IToLogString
	{
		/// <summary>
		/// Фильтрация по типам событий
		/// </summary>
		[DataMember(Order = 101, EmitDefaultValue = false)]
		public virtual StagesLogEventType[] EventTypes { get; set; } = Array.Empty<StagesLogEventType>();

		/// <summary>
		/// Фильтрация по наименованию стадии
		/// </summary>
		[DataMember(Order = 102, EmitDefaultValue = false)]
		public virtual string[] Stage { get; set; } = Array.Empty<string>();

		/// <summary>
		/// Фильтрация по наименованию схемы
		/// </summary>
		[DataMember(Order = 103, EmitDefaultValue = false)]
		public virtual string[] Scheme { get; set; } = Array.Empty<string>();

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

			string stagesInfo = string.Empty;
			if (Stage?.Length > 0)
			{
				// Select(et => et) passes the names through unchanged; the section label is
				// 'Stages' although the property is Stage.
				stagesInfo = string.Join(",", Stage.Select(et => et));
			}
			stagesInfo = ";Stages:[" + stagesInfo + "]";

			string schemesInfo = string.Empty;
			if (Scheme?.Length > 0)
			{
				// Likewise the Scheme array is logged under the label 'Schemes', so {"A","B"}
				// gives ';Schemes:[A,B]'.
				schemesInfo = string.Join(",", Scheme.Select(et => et));
			}
			schemesInfo = ";Schemes:[" + schemesInfo + "]";

			// The sections follow the base text in a fixed order: event types, stages, schemes.
			return baseInfo + eventTypesInfo + stagesInfo + schemesInfo;
		}

		#endregion IToLogString
	}
}
