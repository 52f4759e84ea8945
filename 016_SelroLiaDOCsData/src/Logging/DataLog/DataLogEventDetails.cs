using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Logging.DataLog
{
	/// <summary>
	/// Подробная информация о событиях журнала данных.
	/// </summary>
	[DataContract]
	public class DataLogEventDetails
	{
		#region Свойства
		/// <summary>
		/// Идентификатор события журнала данных.
		/// </summary>
		[DataMember( Order = 1, EmitDefaultValue = false )]
		public virtual long EventId { get; set; }

		/// <summary>
		/// Описание события журнала данных.
		/// </summary>
		[DataMember( Order = 2, EmitDefaultValue = false )]
		public virtual string Description { get; set; } = string.Empty;
		#endregion
	}
}
