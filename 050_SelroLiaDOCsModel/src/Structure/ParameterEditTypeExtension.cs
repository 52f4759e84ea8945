/*
 * Translates parameter edit types into the three-state InplaceEditType and that state into display
 * text. It also answers whether dialog or grid editing is permitted. None of these methods throw:
 * unlisted values fall back to Default or false.
 */
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Structure.Builders;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Structure
{
	public static class ParameterEditTypeExtension
	{
		public static InplaceEditType ToInplaceEditType(this ParameterEditType parameterEditType)
		{
			switch (parameterEditType)
			{
				case ParameterEditType.ChangeFromGridAllowed:
					return InplaceEditType.Allowed;

				case ParameterEditType.ChangeFromGridDenied:
					return InplaceEditType.Forbidden;

				default:
					return InplaceEditType.Default;
			}
		}

		/// <summary>
		/// Same mapping for the ParameterEditType declared in SelroLia.DOCs.Data; the overload
		/// above takes the type that the unqualified name resolves to in this namespace.
		/// </summary>
		public static InplaceEditType ToInplaceEditType(this SelroLia.DOCs.Data.ParameterEditType parameterEditType)
		{
			switch (parameterEditType)
			{
				case SelroLia.DOCs.Data.ParameterEditType.ChangeFromGridAllowed:
					return InplaceEditType.Allowed;

				case SelroLia.DOCs.Data.ParameterEditType.ChangeFromGridDenied:
					return InplaceEditType.Forbidden;

				default:
					return InplaceEditType.Default;
			}
		}

		/// <summary>
		/// Default and any unlisted value both give Texts.DefaultText.
		/// </summary>
		public static string GetText(this InplaceEditType inplaceEditType)
		{
			switch (inplaceEditType)
			{
				case InplaceEditType.Allowed:
					return Texts.AllowedCaption;

				case InplaceEditType.Forbidden:
					return Texts.ForbiddenCaption;

				default:
					return Texts.DefaultText;
			}
		}

		/// <summary>
		/// True for ChangeFromUIAllowed, ChangeFromGridAllowed and ChangeFromGridDenied;
		/// ChangeFromUIDenied, AnyChangeDenied and other values give false.
		/// </summary>
		public static bool IsEditingInDialogAllowed(this ParameterEditType parameterEditType)
		{
			switch (parameterEditType)
			{
				case ParameterEditType.ChangeFromUIAllowed:
				case ParameterEditType.ChangeFromGridAllowed:
				case ParameterEditType.ChangeFromGridDenied:
					return true;

				default:
					return false;
			}
		}

		/// <summary>
		/// True only for AnyChangeDenied and ChangeFromGridDenied, so ChangeFromUIDenied still
		/// leaves grid editing open.
		/// </summary>
		public static bool IsEditingInGridForbidden(this ParameterEditType parameterEditType)
		{
			switch (parameterEditType)
			{
				case ParameterEditType.AnyChangeDenied:
				case ParameterEditType.ChangeFromGridDenied:
					return true;

				default:
					return false;
			}
		}
	}
}
