/*
 * A processing mode whose value and unit can be set, while its name is read-only.
 */
namespace SelroLia.Model.Technology.References.ParametersProvider
{
	public interface IProcessingModeParametersProvider : ITechnologicalObjectParametersProvider
	{
		string Name { get; }
		string Value { get; set; }
		string Unit { get; set; }
	}
}
