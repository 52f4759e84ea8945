/*
 * Filter criteria for the macro run log, carried as a data contract, with a one-line text form for
 * logs and the debugger. ToLogString starts from the base filter's text and appends event types,
 * macro names and macro ids in that order. Each section is always written, with empty brackets
 * when its array is null or empty.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Interfaces;
using SelroLia.DOCs.Data.Logging.WebServices;

namespace SelroLia.DOCs.Data.Logging.MacroRunLog
{
	/// <summary>
	/// Класс, описывающий параметры фильтрации записей в журнале выполнения макросов бизнес-процессов (расширений)
	/// </summary>
	[DataContract]
	[DebuggerDisplay("{ToLogString()}")]
	public class MacroRunLogEventFilter : BaseLogEventFilter, IToLogString
	{
		/// <summary>
		/// Фильтрация по типам событий
		/// </summary>
		[DataMember(Order = 101, EmitDefaultValue = false)]
		public virtual MacroRunLogEventType[] EventTypes { get; set; } = Array.Empty<MacroRunLogEventType>();

		/// <summary>
		/// Фильтрация по наименованию макроса
		/// </summary>
		[DataMember(Order = 102, EmitDefaultValue = false)]
		public virtual string[] MacroNames { get; set; } = Array.Empty<string>();

		/// <summary>
		/// Фильтрация по идентификатору макроса
		/// </summary>
		[DataMember(Order = 103, EmitDefaultValue = false)]
		public virtual int[] MacroIds { get; set; } = Array.Empty<int>();

		#region IToLogString

		public string ToLogString()
		{
			StringBuilder baseInfo = new StringBuilder(base.ToLogString());

			string eventTypesInfo = string.Empty;
			if (EventTypes?.Length > 0)
			{
				// Event types are rendered through EnumToString and joined with commas without
				// spaces.
				eventTypesInfo = string.Join(",", EventTypes.Select(et => et.EnumToString()));
			}
			baseInfo.Append(";EventTypes:[" + eventTypesInfo + "]");

			string macroNamesInfo = string.Empty;
			if (MacroNames?.Length > 0)
			{
				macroNamesInfo = string.Join(",", MacroNames);
			}
			baseInfo.Append(";MacroNames:[" + macroNamesInfo + "]");

			string macroIdsInfo = string.Empty;
			if (MacroIds?.Length > 0)
			{
				// Ids use plain int formatting, so MacroIds {5, 12} give ';MacroIds:[5,12]'.
				macroIdsInfo = string.Join(",", MacroIds);
			}
			baseInfo.Append(";MacroIds:[" + macroIdsInfo + "]");

			// The base text leads, so the criteria from BaseLogEventFilter come before the
			// macro-specific sections.
			return baseInfo.ToString();
		}

		#endregion IToLogString
	}
}
