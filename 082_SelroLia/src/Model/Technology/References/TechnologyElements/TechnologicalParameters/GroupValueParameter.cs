/*
 * A group parameter with no behavior beyond what GroupBaseParameter gives it.
 */
namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalParameters
{
	public class GroupValueParameter : GroupBaseParameter
	{
		public GroupValueParameter(TechnologicalParametersReference reference)
			: base(reference)
		{
		}
	}
}
