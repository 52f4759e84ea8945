/*
 * Element kinds numbered 0 to 5, with Special set apart at 100.
 */
namespace SelroLia.DOCs.References.Styles
{
	public enum ProjectElementType
	{
		ProjectElement = 0,
		SimpleTask = 1,
		ComplexTask = 2,
		Project = 3,
		Marker = 4,
		ControlPoint = 5,
		Special = 100
	}
}
