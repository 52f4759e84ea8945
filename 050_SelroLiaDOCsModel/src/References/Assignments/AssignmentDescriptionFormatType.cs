/*
 * Lists description formats with the values Text 0, Html 1 and Rtf 2.
 */
namespace SelroLia.DOCs.Model.References.Assignments
{
	public enum AssignmentDescriptionFormatType
	{
		Text = 0,
		Html,
		Rtf
	}
}
