using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Interfaces;

namespace SelroLia.DOCs.Data.Logging.AccessesLog
{
	/// <summary>
	/// Фильтр событий журнала доступа.
	/// </summary>
	[DataContract]
	[DebuggerDisplay( "{ToLogString()}" )]
	public class AccessesLogEventFilter : BaseLogEventFilter, IToLogString
	{
		#region Свойства
		/// <summary>
		/// Типы событий журнала доступа.
		/// Если тип события не задан, то будут возвращены все типы событий.
		/// </summary>
		[DataMember( Order = 100, EmitDefaultValue = false )]
		public virtual AccessesLogEventType[] EventTypes { get; set; } = Array.Empty<AccessesLogEventType>();

		/// <summary>
		/// Получить и задать массив имен объектов,
		/// для которых нужно получить события журнала доступов.
		/// Если массив не задан, то события будут получены для всех объектов.
		/// </summary>
		[DataMember( Order = 101, EmitDefaultValue = false )]
		public virtual string[] ReferenceCaptions { get; set; } = Array.Empty<string>();

		/// <summary>
		/// Получить и задать массив идентификаторов, для которых нужно получить события журнала доступов.
		/// Если массив не задан, то события будут возвращены для всех объектов.
		/// </summary>
		[DataMember( Order = 102, EmitDefaultValue = false )]
		public virtual Guid[] ReferenceGuids { get; set; } = Array.Empty<Guid>();
		#endregion

		/// <summary>
		/// Получить стоку со списком свойств.
		/// </summary>
		/// <returns>Строку со списком свойств.</returns>
		public new string ToLogString()
		{
			// Each list is written as ";Name:[a,b]" in a fixed order: event types, captions,
			// guids; a null or empty array yields an empty bracket pair.
			StringBuilder parameters = new( base.ToLogString() );

			string eventTypesString = string.Empty;
			if ( EventTypes?.Length > 0 )
				eventTypesString = string.Join( ",", EventTypes.Select( et => et.EnumToString() ) );
			parameters.Append( $";EventTypes:[{eventTypesString}]" );

			string referenceCaptionsString = string.Empty;
			if ( ReferenceCaptions?.Length > 0 )
				referenceCaptionsString = string.Join( ",", ReferenceCaptions );
			parameters.Append( $";ReferenceCaptions:[{referenceCaptionsString}]" );

			string referenceGuidsString = string.Empty;
			if ( ReferenceGuids?.Length > 0 )
				referenceGuidsString = string.Join( ",", ReferenceGuids );
			parameters.Append( $";ReferenceGuids:[{referenceGuidsString}]" );

			return parameters.ToString();
		}
	}
}
