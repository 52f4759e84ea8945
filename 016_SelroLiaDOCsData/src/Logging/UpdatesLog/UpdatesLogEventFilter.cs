using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Interfaces;

namespace SelroLia.DOCs.Data.Logging.UpdatesLog
{
	[DataContract]
	[DebuggerDisplay("{ToLogString()}")]
	public class UpdatesLogEventFilter : BaseLogEventFilter, IToLogString
	{
		#region Свойства

		/// <summary>
		/// Фильтрация по версии приложения
		/// </summary>
		[DataMember(Order = 101, EmitDefaultValue = false)]
		public virtual string ApplicationVersion { get; set; }

		/// <summary>
		/// Фильтрация по версии предыдущей базы данных
		/// </summary>
		[DataMember(Order = 102, EmitDefaultValue = false)]
		public virtual string PrevDBVersion { get; set; }

		/// <summary>
		/// Фильтрация по версии базы данных
		/// </summary>
		[DataMember(Order = 103, EmitDefaultValue = false)]
		public virtual string DBVersion { get; set; }

		/// <summary>
		/// Фильтрация по версии контракта
		/// </summary>
		[DataMember(Order = 104, EmitDefaultValue = false)]
		public virtual string ContractVersion { get; set; }

		/// <summary>
		/// Фильтрация по типам событий
		/// </summary>
		[DataMember(Order = 110, EmitDefaultValue = false)]
		public virtual UpdatesLogEventType[] EventTypes { get; set; } = Array.Empty<UpdatesLogEventType>();

		#endregion Свойства

		#region IToLogString

		/// <summary>
		/// Appends the event types to the base text, e.g. ";EventTypes:[A,B]". The version filters
		/// are never printed.
		/// </summary>
		public string ToLogString()
		{
			string baseInfo = base.ToLogString();

			string eventTypesInfo = string.Empty;
			// A null or empty array yields ";EventTypes:[]", so both read the same in the log.
			if (EventTypes?.Any() is true)
			{
				eventTypesInfo = string.Join(",", EventTypes.Select(et => et.EnumToString()));
			}
			// The section is always present, even when no types are set.
			eventTypesInfo = ";EventTypes:[" + eventTypesInfo + "]";

			return baseInfo + eventTypesInfo;
		}

		#endregion IToLogString
	}
}
