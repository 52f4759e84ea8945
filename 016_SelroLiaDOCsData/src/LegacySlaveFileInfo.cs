using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Информация об исторических исполнениях
	/// </summary>
	[DataContract]
	public class LegacySlaveFileInfo
	{
		/// <summary>
		/// Идентификатор файла исполнения
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual Guid SlaveFileGuid { get; set; }

		/// <summary>
		/// Путь к файлу исполнения
		/// </summary>
		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual string SlaveFilePath { get; set; }

		/// <summary>
		/// Идентификаторы ссылок, относящихся к файлу исполнения
		/// </summary>
		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual int[] Ids { get; set; }
	}
}
