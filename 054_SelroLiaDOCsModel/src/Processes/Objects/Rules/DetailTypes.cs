/*
 * Enumerates detail kinds: default, system, parameter, to-one and to-many relations.
 */
namespace SelroLia.DOCs.Model.Processes.Objects.Rules
{
	public enum DetailTypes
	{
		Default,
		System,
		Parameter,
		ToOneRelation,
		ToManyRelation,
	}
}
