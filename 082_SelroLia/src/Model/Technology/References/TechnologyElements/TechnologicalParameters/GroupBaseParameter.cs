/*
 * Abstract base shared by the equipment, material and value group parameters; it only passes the
 * reference on to TechnologicalParameter.
 */
namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalParameters
{
	public abstract class GroupBaseParameter : TechnologicalParameter
	{
		public GroupBaseParameter(TechnologicalParametersReference reference)
			: base(reference)
		{
		}
	}
}
