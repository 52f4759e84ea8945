/*
 * Linked-stage access record: the linked-item fields plus a stage id, and AccessTypeID always
 * reports LinkedStage.
 */
namespace SelroLia.DOCs.Data
{
	using System.Runtime.Serialization;

	using SelroLia.DOCs.Common;

	[DataContract]
	public class LinkedStageAccess : BaseLinkedItemAccess
	{
		[DataMember(Order = 400, EmitDefaultValue = false)]
		public virtual int StageID { get; set; }

		[IgnoreDataMember]
		public override AccessTypeID AccessTypeID => AccessTypeID.LinkedStage;
	}
}
