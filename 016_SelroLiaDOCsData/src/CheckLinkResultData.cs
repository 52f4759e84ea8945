using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// One finding of a complex hierarchy link check: what is wrong with linking ChildId under ParentId.
	/// </summary>
	[DataContract]
	public class CheckLinkResultData
	{
		[DataMember(Order = 1)]
		public virtual CheckLinkResult CheckLinkResult { get; set; }

		[DataMember(Order = 2)]
		public virtual int ParentId { get; set; }

		[DataMember(Order = 3)]
		public virtual int ChildId { get; set; }
	}
}
