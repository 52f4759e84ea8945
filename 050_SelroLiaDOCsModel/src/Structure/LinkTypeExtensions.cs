/*
 * Maps each of the seven LinkType values, including Undefined, to its localized name from Texts.
 */
using System;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Structure
{
	public static class LinkTypeExtensions
	{
		public static string GetName(this LinkType type)
		{
			switch (type)
			{
				case LinkType.Undefined:
					return Texts.UndefinedLinkType;

				case LinkType.ManyToMany:
					return Texts.ManyToManyLinkType;

				case LinkType.OneToMany:
					return Texts.OneToManyLinkType;

				case LinkType.OneToOne:
					return Texts.OneToOneLinkType;

				case LinkType.ManyToOne:
					return Texts.ManyToOneLinkType;

				case LinkType.AnyReference:
					return Texts.AnyReferenceLinkType;

				case LinkType.SearchQuery:
					return Texts.SearchQueryLinkType;

				// A value outside the listed cases is not given a fallback name; it throws
				// NotSupportedException carrying the value's EnumToString text.
				default:
					throw new NotSupportedException(type.EnumToString());
			}
		}
	}
}
