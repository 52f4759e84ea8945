using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class CopyObjectsResult
	{
		/// <summary>
		/// Соответствие новых и старых объектов по Guid-у
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual Dictionary<Guid, int> NewToOldObjectMap { get; set; }

		/// <summary>
		/// Соответствие созданных объектов по ИД справочника.
		/// </summary>
		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual Dictionary<int, ReferenceDataObjectCollection> CopiedObjectsByReference { get; set; }
	}
}
