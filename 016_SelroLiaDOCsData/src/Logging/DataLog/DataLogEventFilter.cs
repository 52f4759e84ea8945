using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Converters;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Interfaces;

namespace SelroLia.DOCs.Data.Logging.DataLog
{
	/// <summary>
	/// Фильтр событий журнала данных.
	/// </summary>
	[DataContract]
	[DebuggerDisplay( "{ToLogString()}" )]
	public class DataLogEventFilter : BaseLogEventFilter, IToLogString
	{
		#region Свойства
		/// <summary>
		/// Название объекта, для которого нужно вернуть события журнала данных.
		/// </summary>
		[DataMember( Order = 100, EmitDefaultValue = false )]
		public virtual string ObjectName { get; set; }

		/// <summary>
		/// Идентификаторы объектов, для которых нужно вернуть события журнала данных.
		/// Если идентификатор объекта не задан, то будут возвращены события для всех объектов.
		/// </summary>
		[DataMember( Order = 101, EmitDefaultValue = false )]
		public virtual Guid[] ObjectGuids { get; set; } = Array.Empty<Guid>();

		/// <summary>
		/// Типы событий журнала данных.
		/// Если тип события не задан, то будут возвращены все типы событий.
		/// </summary>
		[DataMember( Order = 102, EmitDefaultValue = false )]
		public virtual DataLogEventType[] EventTypes { get; set; } = Array.Empty<DataLogEventType>();
		#endregion

		/// <summary>
		/// Получить стоку со списком свойств.
		/// </summary>
		/// <returns>Строку со списком свойств.</returns>
		public new string ToLogString()
		{
			// Builds on the base filter text; an object name is added only when set, while guids
			// and event types always appear, even when empty.
			string mask = base.ToLogString();

			if ( !string.IsNullOrEmpty( ObjectName ) )
				mask += $";ObjectName:'{ObjectName}'";

			mask += $";ObjectGuids:'{ObjectToStringConverter.Convert( ObjectGuids, null )}'";
			// Event types are written by their enum string names rather than numeric values; a
			// null array is passed on as null to the converter.
			string values = ObjectToStringConverter.Convert( EventTypes?.Select( et => et.EnumToString() ), null );
			mask += $";EventTypes:{values}";

			return mask;
		}
	}
}
