using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Параметры загрузки истории для определенных файлов.
	/// </summary>
	[DataContract]
	public class FileHistoryLoadSettings
	{
		
		/// <summary>
		/// Id файлов на сервере.
		/// </summary>
		[DataMember( Order = 1, EmitDefaultValue = false )]
		public virtual int[] FileIds { get; set; }
		
		/// <summary>
		/// Дата начала действия.
		/// </summary>
		[DataMember( Order = 2, EmitDefaultValue = false )]
		public virtual DateTime? BeginDate { get; set; }
		

		/// <summary>
		/// Дата окончания действия.
		/// </summary>
		[DataMember( Order = 3, EmitDefaultValue = false )]
		public virtual DateTime? EndDate { get; set; }
		
		
		/// <summary>
		/// <para>True, если необходимо получать историю из системного лога.<br/></para>
		/// <para>False, если необходимо получать историю из таблицы истории FilesHistory.</para>
		/// </summary>
		[DataMember( Order = 4, EmitDefaultValue = false )]
		public virtual bool UseSystemLogSearchType { get; set; }

		/// <summary>
		/// Фильтрация данных по Id пользователя в логе сессии.
		/// </summary>
		[DataMember( Order = 5, EmitDefaultValue = false )]
		public virtual int UserId { get; set; }
		

	}
}
