using System.Diagnostics;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Logging.DataLog
{
	/// <summary>
	/// Ссылка на объект с данными.
	/// </summary>
	[DataContract]
	[DebuggerDisplay("Id:{Key.Id}; Name: {Name}")]
	public class DataLogReference
	{
		/// <summary>
		/// Уникальный идентификатор объекта.
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual GuidKey Key
		{
			// Key is left null by the parameterless construction, so Id in the debugger display is
			// unavailable until a key is assigned.
			get;
			set;
		}

		/// <summary>
		/// Название объекта.
		/// </summary>
		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual string Name
		{
			get;
			set;
		}

		/// <summary>
		/// Признак того, что для объекта записываются изменения в журнале данных.
		/// </summary>
		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual bool DataLogEnabled
		{
			// With EmitDefaultValue false, a false flag and a zero record count are omitted from
			// the wire and read back as their defaults.
			get;
			set;
		}

		/// <summary>
		/// Записей в журнале данных.
		/// </summary>
		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual int DataLogRecordsCount
		{
			get;
			set;
		}
	}
}
