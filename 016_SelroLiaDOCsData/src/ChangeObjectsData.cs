using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Данные для сохранения/удаления объектов в модели данных сервера DOCs.
	/// </summary>
	[DataContract]
	public class ChangeObjectsData
	{
		/// <summary>
		/// Both members may be null and are then omitted, so readers should treat null as an empty
		/// request.
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual ReferenceDataObjectCollection ToSave { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual List<ObjectKey> ToDelete { get; set; }
	}
}
