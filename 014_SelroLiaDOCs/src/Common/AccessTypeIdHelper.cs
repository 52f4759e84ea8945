/*
 * Maps an AccessTypeID to the name of the table holding rights of that kind. For example,
 * GetAccessType(ObjectEdit, 3) gives LinkedObjects, which maps to "ArLinkedObjects".
 */
using System;

using SelroLia.DOCs.Common.Extensions;


namespace SelroLia.DOCs.Common
{
	public static class AccessTypeIdHelper
	{
		public static string GetTableName(this AccessTypeID accessTypeID)
		{
			switch (accessTypeID)
			{
				case AccessTypeID.Reference:
					return "ArReferences";

				case AccessTypeID.Object:
					return "ArReferenceObjects";

				case AccessTypeID.System:
					return "ArSystem";

				case AccessTypeID.Link:
					return "ArLinks";

				case AccessTypeID.LinkedObjects:
					return "ArLinkedObjects";

				case AccessTypeID.Owner:
					return "ArReferenceOwners";

				case AccessTypeID.Stage:
					return "ArStages";

				case AccessTypeID.LinkedStage:
					return "ArLinkedStages";

				// All and unknown values have no table and throw NotSupportedException carrying
				// EnumToString of the value.
				default:
					throw new NotSupportedException(accessTypeID.EnumToString());
			}
		}
	}
}
