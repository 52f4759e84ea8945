/*
 * Kinds of value origin; None is zero, the default for an unset field.
 */
namespace SelroLia.DOCs.References.InclusionRules
{
	public enum ValueSource
	{
		None = 0,
		Parameter = 1,
		LinkToOne = 2,
		LinkToMany = 3,
		ObjectsList = 4,
		Children = 5
	}
}
