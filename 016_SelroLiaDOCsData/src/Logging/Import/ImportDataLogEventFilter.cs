/*
 * Import-log filter criteria that travel as a data contract and can render themselves as one line
 * for logging and the debugger. ToLogString takes the base filter's string and appends event
 * types, file names and group names in that fixed order. Each section is written as ';Name:[...]'
 * and appears even when its list is empty.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Interfaces;

namespace SelroLia.DOCs.Data.Logging.Import
{
	/// <summary>
	/// Класс, описывающий параметры фильтрации записей в журнале импорта данных
	/// </summary>
	[DataContract]
	[DebuggerDisplay("{ToLogString()}")]
	public class ImportDataLogEventFilter : BaseLogEventFilter, IToLogString
	{
		/// <summary>
		/// Фильтрация по типам событий
		/// </summary>
		[DataMember(Order = 101, EmitDefaultValue = false)]
		public virtual ImportDataLogEventType[] EventTypes { get; set; } = Array.Empty<ImportDataLogEventType>();

		/// <summary>
		/// Фильтрация по наименованию файла
		/// </summary>
		[DataMember(Order = 102, EmitDefaultValue = false)]
		public virtual string[] FileNames { get; set; } = Array.Empty<string>();

		/// <summary>
		/// Фильтрация по наименованию группы
		/// </summary>
		[DataMember(Order = 103, EmitDefaultValue = false)]
		public virtual string[] GroupNames { get; set; } = Array.Empty<string>();

		#region IToLogString

		public string ToLogString()
		{
			StringBuilder baseInfo = new StringBuilder(base.ToLogString());

			string eventTypesInfo = string.Empty;
			// Null and empty arrays both skip the join, since null?.Length > 0 is false, which
			// leaves ';EventTypes:[]'.
			if (EventTypes?.Length > 0)
			{
				// Each type goes through EnumToString, and the results are joined by a bare comma
				// with no spaces.
				eventTypesInfo = string.Join(",", EventTypes.Select(et => et.EnumToString()));
			}
			baseInfo.Append(";EventTypes:[" + eventTypesInfo + "]");

			string fileNamesInfo = string.Empty;
			if (FileNames?.Length > 0)
			{
				// File names are joined unchanged, so FileNames {"a.xml","b.xml"} yields
				// ';FileNames:[a.xml,b.xml]'.
				fileNamesInfo = string.Join(",", FileNames);
			}
			baseInfo.Append(";FileNames:[" + fileNamesInfo + "]");

			string groupNamesInfo = string.Empty;
			if (GroupNames?.Length > 0)
			{
				groupNamesInfo = string.Join(",", GroupNames);
			}
			baseInfo.Append(";GroupNames:[" + groupNamesInfo + "]");

			return baseInfo.ToString();
		}

		#endregion IToLogString
	}
}
