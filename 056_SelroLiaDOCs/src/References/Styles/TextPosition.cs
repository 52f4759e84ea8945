/*
 * Text positions: values 5 to 9 are the Fact variants of 0 to 4.
 */
namespace SelroLia.DOCs.References.Styles
{
	public enum TextPosition
	{
		Inner = 0,
		Left = 1,
		Rigth = 2,
		Top = 3,
		Bottom = 4,
		InnerFact = 5,
		LeftFact = 6,
		RigthFact = 7,
		TopFact = 8,
		BottomFact = 9
	}
}
