/*
 * User access record that adds a stage id; AccessTypeID always reports Stage, and the constructor
 * does nothing.
 */
namespace SelroLia.DOCs.Data
{
	using System.Runtime.Serialization;

	using SelroLia.DOCs.Common;

	[DataContract]
	public class StageAccess : BaseUserAccess
	{
		[DataMember(Order = 200, EmitDefaultValue = false)]
		public virtual int StageID { get; set; }

		[IgnoreDataMember]
		public override AccessTypeID AccessTypeID => AccessTypeID.Stage;

		public StageAccess()
		{
		}
	}
}
