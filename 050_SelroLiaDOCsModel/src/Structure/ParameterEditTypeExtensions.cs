/*
 * Maps each of the five ParameterEditType values to its localized name from Texts, for showing the
 * edit mode to a user.
 */
using System;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Structure
{
	public static class ParameterEditTypeExtensions
	{
		public static string GetEditTypeName(this ParameterEditType type)
		{
			switch (type)
			{
				case ParameterEditType.ChangeFromUIAllowed:
					return Texts.ParameterEditTypeChangeFromUIAllowed;

				case ParameterEditType.ChangeFromGridAllowed:
					return Texts.ParameterEditTypeChangeFromGridAllowed;

				case ParameterEditType.ChangeFromUIDenied:
					return Texts.ParameterEditTypeChangeFromUIDenied;

				case ParameterEditType.AnyChangeDenied:
					return Texts.ParameterEditTypeAnyChangeDenied;

				case ParameterEditType.ChangeFromGridDenied:
					return Texts.ParameterEditTypeChangeFromGridDenied;

				// Unlike ToInplaceEditType, which falls back to Default, an unlisted value here
				// throws NotSupportedException carrying its EnumToString text.
				default:
					throw new NotSupportedException(type.EnumToString());
			}
		}
	}
}
