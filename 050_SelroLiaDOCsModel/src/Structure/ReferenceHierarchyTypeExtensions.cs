/*
 * Maps each hierarchy type to its localized display text. Any value other than None, Simple or
 * Complex throws NotSupportedException carrying the enum's text form.
 */
using System;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Structure
{
	public static class ReferenceHierarchyTypeExtensions
	{
		public static string GetName(this ReferenceHierarchyType type)
		{
			switch (type)
			{
				case ReferenceHierarchyType.None:
					return Texts.ReferenceHierarchyTypeNone;

				case ReferenceHierarchyType.Simple:
					return Texts.ReferenceHierarchyTypeSimple;

				case ReferenceHierarchyType.Complex:
					return Texts.ReferenceHierarchyTypeComplex;
			}

			throw new NotSupportedException(type.EnumToString());
		}
	}
}
