/*
 * Where label text sits; None, listed first, is zero and the default.
 */
namespace SelroLia.DOCs.References.Labels
{
	public enum LabelTextPosition
	{
		None,
		Left,
		Right,
		Top,
		Bottom
	}
}
