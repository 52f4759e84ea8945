using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// An object of a reference in short: reference, object id, Guid and name.
	/// </summary>
	[Serializable]
	[DataContract]
	public class SimpleObject
	{
		[DataMember(Order = 1)]
		public int ReferenceID { get; set; }

		[DataMember(Order = 2)]
		public int s_ObjectID { get; set; }

		[DataMember(Order = 3)]
		public Guid s_Guid { get; set; }

		[DataMember(Order = 4)]
		public string Name { get; set; }

		public override string ToString() => Name;
	}
}
