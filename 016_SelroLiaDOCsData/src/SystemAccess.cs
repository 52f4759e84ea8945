/*
 * User access record with no extra fields; AccessTypeID always reports System.
 */
namespace SelroLia.DOCs.Data
{
	using System.Runtime.Serialization;

	using SelroLia.DOCs.Common;

	[DataContract]
	public class SystemAccess : BaseUserAccess
	{
		[IgnoreDataMember]
		public override AccessTypeID AccessTypeID => AccessTypeID.System;

		public SystemAccess()
		{
		}
	}
}
