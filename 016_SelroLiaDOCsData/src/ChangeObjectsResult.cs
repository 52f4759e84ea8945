using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Результат сохранения/удаления объектов в модели данных сервера DOCs.
	/// </summary>
	[DataContract]
	public class ChangeObjectsResult
	{
		/// <summary>
		/// A null result is omitted from the message; DeleteResult maps an int key to the outcome
		/// of that delete.
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual ReferenceDataObjectCollection SaveResult { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual Dictionary<int, DeleteOperationResult> DeleteResult { get; set; }
	}
}
