/*
 * Filter criteria for the structure log, selecting events by type, reference caption and reference
 * GUID, serialized as a data contract. ToLogString renders them after the base filter's text as
 * three ';Name:[...]' sections in that order. Each section is present even when its array is null
 * or empty.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Interfaces;

namespace SelroLia.DOCs.Data.Logging.StructureLog
{
	/// <summary>
	/// Класс, описывающий параметры фильтрации событий для журнала событий "Структура"
	/// </summary>
	[DataContract]
	[DebuggerDisplay("{ToLogString()}")]
	public class StructureLogEventFilter : BaseLogEventFilter, IToLogString
	{
		/// <summary>
		/// Фильтрация по типам событий
		/// </summary>
		[DataMember(Order = 100, EmitDefaultValue = false)]
		public virtual StructureLogEventType[] EventTypes { get; set; } = Array.Empty<StructureLogEventType>();

		/// <summary>
		/// Фильтрация по названиям справочников
		/// </summary>
		[DataMember(Order = 101, EmitDefaultValue = false)]
		public virtual string[] ReferenceCaptions { get; set; } = Array.Empty<string>();

		/// <summary>
		/// Фильтрация по идентификаторам справочников
		/// </summary>
		[DataMember(Order = 102, EmitDefaultValue = false)]
		public virtual Guid[] ReferenceGuids { get; set; } = Array.Empty<Guid>();

		#region IToLogString

		public string ToLogString()
		{
			string baseInfo = base.ToLogString();

			string eventTypesInfo = string.Empty;
			if (EventTypes?.Length > 0)
			{
				// Event types go through EnumToString and are joined by bare commas.
				eventTypesInfo = string.Join(",", EventTypes.Select(et => et.EnumToString()));
			}
			eventTypesInfo = ";EventTypes:[" + eventTypesInfo + "]";

			string referenceCaptionsInfo = string.Empty;
			if (ReferenceCaptions?.Length > 0)
			{
				referenceCaptionsInfo = string.Join(",", ReferenceCaptions);
			}
			referenceCaptionsInfo = ";ReferenceCaptions:[" + referenceCaptionsInfo + "]";

			string referenceGuidsInfo = string.Empty;
			if (ReferenceGuids?.Length > 0)
			{
				// string.Join calls Guid.ToString, which uses the hyphenated 36-character form, so
				// two GUIDs become two such strings separated by one comma.
				referenceGuidsInfo = string.Join(",", ReferenceGuids);
			}
			referenceGuidsInfo = ";ReferenceGuids:[" + referenceGuidsInfo + "]";

			// Each section already starts with ';', so plain concatenation keeps them delimited.
			return baseInfo + eventTypesInfo + referenceCaptionsInfo + referenceGuidsInfo;
		}

		#endregion IToLogString
	}
}
