using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// A stage in short: key, name and comment.
	/// </summary>
	[Serializable]
	[DataContract]
	public class SimpleStage
	{
		[DataMember(Order = 1)]
		public int PK { get; set; }

		[DataMember(Order = 2)]
		public string Name { get; set; }

		[DataMember(Order = 3)]
		public string Comment { get; set; }

		public override string ToString() => Name;
	}
}
