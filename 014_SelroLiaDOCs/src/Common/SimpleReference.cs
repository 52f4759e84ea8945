using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// A reference (catalog) in short: key, table and caption.
	/// </summary>
	[Serializable]
	[DataContract]
	public class SimpleReference
	{
		[DataMember(Order = 1)]
		public int PK { get; set; }

		[DataMember(Order = 2)]
		public string TableName { get; set; }

		[DataMember(Order = 3)]
		public string Caption { get; set; }

		public override string ToString() => Caption;
	}
}
