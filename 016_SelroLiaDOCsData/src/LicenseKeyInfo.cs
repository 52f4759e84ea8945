using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Информация о ключе защиты
	/// </summary>
	[DataContract]
	public class LicenseKeyInfo
	{
		/// <summary>
		/// DataContractSerializer does not run this constructor when deserializing, so initial
		/// values set here would not apply to received objects.
		/// </summary>
		public LicenseKeyInfo()
		{
		}

		/// <summary>
		/// Идентификатор ключа защиты
		/// </summary>
		[DataMember( Order = 1, EmitDefaultValue = false )]
		public virtual UInt64 HaspID { get; set; }

		/// <summary>
		/// Адрес сервера защиты
		/// </summary>
		[DataMember( Order = 2, EmitDefaultValue = false )]
		public virtual string ServerAddress { get; set; }

		/// <summary>
		/// Дата окончания сопровождения
		/// </summary>
		[DataMember( Order = 3, EmitDefaultValue = false )]
		public virtual DateTime SupportEndDate { get; set; }

		/// <summary>
		/// Дата окончания действия хронометражного лицензирования
		/// </summary>
		[DataMember( Order = 4, EmitDefaultValue = false )]
		public virtual DateTime OperationTestingEndDate { get; set; }
	}
}
