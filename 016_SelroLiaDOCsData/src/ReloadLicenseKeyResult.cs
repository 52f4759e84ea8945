using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Результат выполнения перезагрузки лицензионного ключа защиты
	/// </summary>
	[DataContract]
	public class ReloadLicenseKeyResult
	{ 
		/// <summary>
		/// Результат, что операция выполнена успешно
		/// </summary>
		[DataMember( Order = 1, EmitDefaultValue = false )]
		public virtual bool Success { get; set; }
		
		/// <summary>
		/// Результат в текстовой форме
		/// </summary>
		[DataMember( Order = 2, EmitDefaultValue = false )]
		public virtual string Message { get; set; }
	}
}
