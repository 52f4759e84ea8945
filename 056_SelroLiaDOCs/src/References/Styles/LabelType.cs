/*
 * Label kinds: begin, end, check, and fixed begin or end.
 */
namespace SelroLia.DOCs.References.Styles
{
	public enum LabelType
	{
		Begin = 0,
		End = 1,
		Check = 2,
		BeginFixed = 3,
		EndFixed = 4
	}
}
