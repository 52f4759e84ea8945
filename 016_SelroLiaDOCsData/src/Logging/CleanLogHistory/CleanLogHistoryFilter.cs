using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;

using SelroLia.DOCs.Common.Interfaces;

namespace SelroLia.DOCs.Data.Logging.CleanLogHistory
{
	/// <summary>
	/// Фильтр событий для очистки журнала данных.
	/// </summary>
	[DataContract]
	[DebuggerDisplay( "{ToLogString()}" )]
	public class CleanLogHistoryFilter : BaseLogEventFilter, IToLogString
	{
		#region Свойства
		/// <summary>
		/// Получить и задать тип журнала, из которого нужно очистить записи.
		/// </summary>
		[DataMember( Order = 100, EmitDefaultValue = false )]
		public virtual LogManagerType[] LogType { get; set; }

		/// <summary>
		/// Типы событий журнала очистки истории журналов.
		/// Если тип события не задан, то будут возвращены все типы событий.
		/// </summary>
		[DataMember( Order = 101, EmitDefaultValue = false )]
		public virtual CleanLogHistoryEventType[] EventTypes { get; set; } = Array.Empty<CleanLogHistoryEventType>();
		#endregion

		/// <summary>
		/// Получить стоку со списком свойств.
		/// </summary>
		/// <returns>Строку со списком свойств.</returns>
		public new string ToLogString()
		{
			// Log types and event types are always listed in brackets; a null or empty array gives
			// "[]", so both cases log the same way.
			string parameters = base.ToLogString();

			string logTypes = string.Empty;

			if ( LogType?.Length > 0 )
				logTypes = string.Join( ",", LogType );

			parameters += $";LogType:[{logTypes}]";

			string eventTypesString = string.Empty;

			if ( EventTypes?.Length > 0 )
				eventTypesString = string.Join( ",", EventTypes );

			return $"{parameters};EventTypes:[{eventTypesString}]";
		}
	}
}
