/*
 * Maps each label type to its localized caption from the project-management resource texts; any
 * value without its own case falls back to the enum member's name.
 */
using SelroLia.DOCs.References.Styles;
using SelroLia.DOCs.Resources.ProjectManagement;

namespace SelroLia.DOCs.Model.Styles.Settings
{
	public static class LabelTypeExt
	{
		public static string GetText( this LabelType labelType )
		{
			switch( labelType )
			{
			case LabelType.Begin: return Texts.Begin;
			case LabelType.Check: return Texts.CheckDate;
			case LabelType.End: return Texts.Finish;
			case LabelType.BeginFixed: return Texts.BeginFixed;
			case LabelType.EndFixed: return Texts.EndFixed;
			default: return labelType.ToString();
			}
		}
	}
}
