using System;
using System.Runtime.Serialization;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data.Logging.AccessesLog
{
	/// <summary>
	/// Фильтр параметров журнала доступа.
	/// </summary>
	[DataContract]
	public class AccessesLogFilterParameters : BaseLogFilterParameters
	{
		#region Свойства
		/// <summary>
		/// Получить и задать массив имен объектов, для которых нужно получить параметры журнала доступов.
		/// Если массив не задан, то параметры будут получены для всех объектов.
		/// </summary>
		[DataMember( Order = 100, EmitDefaultValue = false )]
		public virtual string[] ReferenceCaptions { get; set; } = Array.Empty<string>();

		/// <summary>
		/// Получить и задать массив уникальных идентификаторов, для которых нужно получить параметры журнала доступов.
		/// Если массив не задан, то параметры будут возвращены для всех объектов.
		/// </summary>
		[DataMember( Order = 101, EmitDefaultValue = false )]
		public virtual Guid[] ReferenceGuids { get; set; } = Array.Empty<Guid>();
		#endregion
	}
}
