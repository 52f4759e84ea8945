/*
 * Records a client view's id, name, last visit time and visit count, and can copy itself.
 */
using System;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common.Interfaces;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Plugins;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Data.Profiler
{
	[DataContract]
	[Serializable]
	public class ClientViewInfo
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual System.Int32 ClientViewId { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual System.String Name { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual System.DateTime LastVisit { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual System.Int32 Visits { get; set; }

		/// <summary>
		/// Builds a new instance from the four members; all are value types or immutable strings,
		/// so changing the copy never touches the original.
		/// </summary>
		public ClientViewInfo Clone()
		{
			return new ClientViewInfo
			{
				ClientViewId = ClientViewId,
				Name = Name,
				LastVisit = LastVisit,
				Visits = Visits,
			};
		}
	}
}
