using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Информация о лицензионной квоте пользователя системы
	/// </summary>
    [DataContract]
    public class LicenseQuota
	{
		
		/// <summary>
		/// Лицензия
		/// </summary>
		[DataMember( Order = 1, EmitDefaultValue = false )]
		public virtual LicenseId LicenseId { get; set; }
		
		/// <summary>
		/// Идентификатор пользователя
		/// </summary>
		[DataMember( Order = 2, EmitDefaultValue = false )]
		public virtual Int32 UserId { get; set; }
		
		/// <summary>
		/// Общее количество квот у пользователя
		/// </summary>
		[DataMember( Order = 3, EmitDefaultValue = false )]
		public virtual Int32 TotalCount { get; set; }
		
		/// <summary>
		/// Доступное количество квот у пользователя
		/// </summary>
		[DataMember( Order = 4, EmitDefaultValue = false )]
		public virtual Int32 AvailableCount { get; set; }
	}
}
