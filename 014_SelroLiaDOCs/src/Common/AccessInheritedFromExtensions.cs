/*
 * Maps each of the twelve AccessInheritedFrom members to its display name in Resources, in the
 * same member order as GetString in AccessInheritedFromExtension, which reads
 * CustomAttributesResources instead. Here a value outside the twelve throws NotSupportedException
 * carrying EnumToString of the value, where GetString returns an empty string. Choose between them
 * by whether an unknown source should fail or show nothing. A member added to the enum needs a
 * case in both methods.
 */
using System;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Resources;


namespace SelroLia.DOCs.Common
{
	public static class AccessInheritedFromExtensions
	{
		public static string GetName(this AccessInheritedFrom type)
		{
			switch (type)
			{
				case AccessInheritedFrom.Own:
					return Resources.Resources.AccessInheritedFromOwn;
				case AccessInheritedFrom.Reference:
					return Resources.Resources.AccessInheritedFromReference;
				case AccessInheritedFrom.LinkedObjectStage:
					return Resources.Resources.AccessInheritedFromLinkedObjectStage;
				case AccessInheritedFrom.LinkedObject:
					return Resources.Resources.AccessInheritedFromLinkedObject;
				case AccessInheritedFrom.Owner:
					return Resources.Resources.AccessInheritedFromOwner;
				case AccessInheritedFrom.LinkedOwners:
					return Resources.Resources.AccessInheritedFromLinkedOwners;
				case AccessInheritedFrom.Object:
					return Resources.Resources.AccessInheritedFromObject;
				case AccessInheritedFrom.ParentObjects:
					return Resources.Resources.AccessInheritedFromParentObjects;
				case AccessInheritedFrom.Stage:
					return Resources.Resources.AccessInheritedFromStage;
				case AccessInheritedFrom.LinkedObjectReference:
					return Resources.Resources.AccessInheritedFromLinkedObjectReference;
				case AccessInheritedFrom.Credentials:
					return Resources.Resources.AccessInheritedFromCredentials;
				case AccessInheritedFrom.Link:
					return Resources.Resources.AccessInheritedFromLink;

				default:
					throw new NotSupportedException(type.EnumToString());
			}
		}
	}
}
