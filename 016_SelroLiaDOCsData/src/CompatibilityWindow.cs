/*
 * Identifies one compatibility window by a GUID, an integer id and a type id for data-contract
 * transfer; zero ids and an empty GUID are omitted from the serialized output.
 */
using System;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Класс, описывающий окно совместимости
	/// </summary>
	[DataContract]
	public class CompatibilityWindow
	{
        public CompatibilityWindow()
        {
        }

        [DataMember( Order = 1, EmitDefaultValue = false )]
        public virtual Guid Guid { get; set; }

        [DataMember( Order = 2, EmitDefaultValue = false )]
        public virtual Int32 Id { get; set; }

        [DataMember( Order = 3, EmitDefaultValue = false )]
        public virtual Int32 TypeId { get; set; }
	}
}
