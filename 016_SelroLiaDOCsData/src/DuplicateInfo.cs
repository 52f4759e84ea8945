using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class DuplicateInfo
	{
		/// <summary>
		/// Данные дубликатов
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual GroupObjects<ReferenceDataObject> GroupObjects { get; set; }

		/// <summary>
		/// True - если объект можно восстановить с автоматическим переименованием.
		/// </summary>
		[DataMember(Order= 2, EmitDefaultValue = false)]
		public virtual bool CanRestoreWithRename { get; set; }

		/// <summary>
		/// These two members are not data members, so they are not transferred between client and
		/// server.
		/// </summary>
		public Dictionary<int, (ParameterGroup group, ParameterInfo parameter)> ParametersForRename { get; set; }
		public List<UniqueIndexCheckError> DuplicateMap { get; set; }
	}
}
