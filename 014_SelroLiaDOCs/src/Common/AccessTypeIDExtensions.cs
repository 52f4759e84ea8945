/*
 * Gives the display name from Resources for each of the nine AccessTypeID members. This includes
 * Owner, Stage and LinkedStage, which AccessCommandIdExtensions.GetAccessType never returns. Any
 * other value throws NotSupportedException carrying EnumToString of the value.
 */
using System;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Resources;

namespace SelroLia.DOCs.Common
{
	public static class AccessTypeIDExtensions
	{
		public static string GetName(this AccessTypeID type)
		{
			switch (type)
			{
				// All is named here even though GetTableName has no table for it.
				case AccessTypeID.All:
					return Resources.Resources.AccessTypeIDAll;

				case AccessTypeID.Reference:
					return Resources.Resources.AccessTypeIDReference;

				case AccessTypeID.Object:
					return Resources.Resources.AccessTypeIDObject;

				case AccessTypeID.System:
					return Resources.Resources.AccessTypeIDSystem;

				case AccessTypeID.Link:
					return Resources.Resources.AccessTypeIDLink;

				case AccessTypeID.LinkedObjects:
					return Resources.Resources.AccessTypeIDLinkedObjects;

				case AccessTypeID.Owner:
					return Resources.Resources.AccessTypeIDOwner;

				case AccessTypeID.Stage:
					return Resources.Resources.AccessTypeIDStage;

				case AccessTypeID.LinkedStage:
					return Resources.Resources.AccessTypeIDLinkedStage;

				default:
					throw new NotSupportedException(type.EnumToString());
			}
		}
	}
}
