/*
 * Maps each load-option parameter to its display text from the resource strings, which the
 * load-option path items show as their Name; any value other than the five listed makes GetName
 * throw NotSupportedException rather than return a name.
 */
using System;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Search.Path.LoadOptions
{
	public static class LoadOptionsParameterExtensions
	{
		public static String GetName(this LoadOptionsParameter parameter)
		{
			switch (parameter)
			{
				case LoadOptionsParameter.RootObject:
					return Texts.RootObject;

				case LoadOptionsParameter.Offset:
					return Texts.SkipDescription;

				case LoadOptionsParameter.Count:
					return Texts.CountDescription;

				case LoadOptionsParameter.OnlyChildrenObjects:
					return Texts.OnlyChildrenObjects;

				case LoadOptionsParameter.SortField:
					return Texts.SortField;

				default:
					throw new NotSupportedException(parameter.EnumToString());
			}
		}
	}
}
