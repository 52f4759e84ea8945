/*
 * Helpers on AccessInheritedFrom: a loose equality test, a check for which sources allow an access
 * direction, and display strings from CustomAttributesResources. GetString maps the same twelve
 * members as GetName in AccessInheritedFromExtensions, but returns an empty string for unknown
 * values where GetName throws.
 */
using System;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Resources;

namespace SelroLia.DOCs.Common
{
	public static class AccessInheritedFromExtension
	{
		/// <summary>
		/// Compares only the two OneOf results against the same four members, never the values
		/// themselves. So two different values count as identical whenever OneOf gives the same
		/// result for both.
		/// </summary>
		public static bool IsIdentical(this AccessInheritedFrom value, AccessInheritedFrom other)
		{
			var a = value.OneOf(
				AccessInheritedFrom.Own,
				AccessInheritedFrom.Reference,
				AccessInheritedFrom.Object,
				AccessInheritedFrom.ParentObjects);

			var b = other.OneOf(
				AccessInheritedFrom.Own,
				AccessInheritedFrom.Reference,
				AccessInheritedFrom.Object,
				AccessInheritedFrom.ParentObjects);

			return a == b;
		}

		/// <summary>
		/// True for Own, LinkedObject, Object and ParentObjects, and for any value the caller adds.
		/// Reference alone gives false, but Reference with additional Reference gives true. An
		/// empty list skips the search, while passing null as the array itself throws
		/// NullReferenceException on Length.
		/// </summary>
		public static bool SupportsAccessDirection(this AccessInheritedFrom value, params AccessInheritedFrom[] additional)
		{
			return value == AccessInheritedFrom.Own
				|| value == AccessInheritedFrom.LinkedObject
				|| value == AccessInheritedFrom.Object
				|| value == AccessInheritedFrom.ParentObjects
				|| (additional.Length > 0 && Array.Exists(additional, a => a == value));
		}

		public static string GetString(this AccessInheritedFrom value)
		{
			switch (value)
			{
				case AccessInheritedFrom.Own: return CustomAttributesResources.AccessInheritedFrom_Own;
				case AccessInheritedFrom.Reference: return CustomAttributesResources.AccessInheritedFrom_Reference;
				case AccessInheritedFrom.LinkedObjectStage: return CustomAttributesResources.AccessInheritedFrom_LinkedObjectStage;
				case AccessInheritedFrom.LinkedObject: return CustomAttributesResources.AccessInheritedFrom_LinkedObject;
				case AccessInheritedFrom.Owner: return CustomAttributesResources.AccessInheritedFrom_Owner;
				case AccessInheritedFrom.LinkedOwners: return CustomAttributesResources.AccessInheritedFrom_LinkedOwners;
				case AccessInheritedFrom.Object: return CustomAttributesResources.AccessInheritedFrom_Object;
				case AccessInheritedFrom.ParentObjects: return CustomAttributesResources.AccessInheritedFrom_ParentObjects;
				case AccessInheritedFrom.Stage: return CustomAttributesResources.AccessInheritedFrom_Stages;
				case AccessInheritedFrom.LinkedObjectReference: return CustomAttributesResources.AccessInheritedFrom_LinkedObjectReference;
				case AccessInheritedFrom.Credentials: return CustomAttributesResources.AccessInheritedFrom_Credentials;
				case AccessInheritedFrom.Link: return CustomAttributesResources.AccessInheritedFrom_Link;

				default: return string.Empty;
			}
		}
	}
}
