/*
 * Maps each parameter-group visibility to its localized display text. Invisible, Visible and
 * InvisibleInCatalog are handled; any other value throws NotSupportedException with the enum's
 * text.
 */
using System;
using System.Diagnostics;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Structure
{
	[DebuggerDisplay("{ToString()}")]
	public static class ReferenceVisibilityExtensions
	{
		public static string GetName(this ReferenceVisibility visibility)
		{
			switch (visibility)
			{
				case ReferenceVisibility.Invisible:
					return Texts.ParameterGroupVisibilityInvisible;

				case ReferenceVisibility.Visible:
					return Texts.ParameterGroupVisibilityVisible;

				case ReferenceVisibility.InvisibleInCatalog:
					return Texts.ParameterGroupVisibilityInvisibleInCatalog;
			}

			throw new NotSupportedException(visibility.EnumToString());
		}
	}
}
