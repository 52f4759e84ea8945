/*
 * Tolerance display formats with explicit values from 0 to 5, where Default is 0.
 */
namespace SelroLia.Model.Technology.Macros
{
	public enum ToleranceDisplayFormat
	{
		Default = 0,
		AllFraction = 1,
		AllString = 2,
		DeviationsFraction = 3,
		DeviationsString = 4,
		ToleranceZone = 5
	}
}
